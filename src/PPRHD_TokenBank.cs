using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Limits how many enemies attack at once: an attack state asks for a token of its type before it
/// starts and returns it when it ends. A user already holding a token of that type keeps it.
/// </summary>
public class PPRHD_TokenBank
{
    public enum TokenType
    {
        Melee,
        Ranged,
        Jump
    }

    /// <summary>
    /// How many users may hold a token of one type at the same time.
    /// </summary>
    public int TokensPerType = 2;

    private static PPRHD_TokenBank _instance;

    public static PPRHD_TokenBank Instance => _instance ??= new PPRHD_TokenBank();

    private readonly Dictionary<TokenType, List<PPRHD_TokenBankUser>> _holders = new Dictionary<TokenType, List<PPRHD_TokenBankUser>>();

    public bool AskForToken(PPRHD_TokenBankUser user, TokenType type)
    {
        if (!user)
        {
            return false;
        }

        List<PPRHD_TokenBankUser> holders = Holders(type);
        // Users destroyed while holding a token give it back.
        holders.RemoveAll(h => !h);
        if (holders.Contains(user))
        {
            return true;
        }

        if (holders.Count >= TokensPerType)
        {
            return false;
        }

        holders.Add(user);
        return true;
    }

    public void ReturnToken(PPRHD_TokenBankUser user, TokenType type)
    {
        Holders(type).Remove(user);
    }

    private List<PPRHD_TokenBankUser> Holders(TokenType type)
    {
        if (!_holders.TryGetValue(type, out List<PPRHD_TokenBankUser> holders))
        {
            _holders[type] = holders = new List<PPRHD_TokenBankUser>();
        }

        return holders;
    }
}
