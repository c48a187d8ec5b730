using UnityEngine;

/// <summary>
/// The agent's side of the token bank: the bank counts tokens per user, and a destroyed user's
/// tokens go back to the bank.
/// </summary>
public class PPRHD_TokenBankUser : MonoBehaviour
{
}
