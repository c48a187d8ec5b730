/*
 * Fills one row of a friends leaderboard from a Steam entry. It shows the name, a preformatted
 * time string, a medal for the top three friend ranks, a white highlight for the local player, and
 * an avatar loaded in the background. Text colors are cached once so the highlight can be undone
 * when the row is filled again for someone else. The static FormatTime overloads turn milliseconds
 * or seconds into the display string.
 */
using Cysharp.Threading.Tasks;
using Steamworks;
using Steamworks.Data;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Color = UnityEngine.Color;

public class PPRHD_FriendScoresListEntry : MonoBehaviour
{
    public GameObject Medal_Gold;
    public GameObject Medal_Silver;
    public GameObject Medal_Bronze;
    public UnityEngine.UI.Image AvatarImage;
    public TMP_Text Name;
    public TMP_Text Time;
    public GameObject ItsMeBg;
    private Color _nameOriginalColor;
    private Color _timeOriginalColor;
    private bool _originalColorsCached;

    private void Awake()
    {
        CacheOriginalColors();
    }

    private void CacheOriginalColors()
    {
        // Runs from Awake or from the first SetupEntry, whichever comes first; later calls return,
        // so the white highlight never overwrites the cached colors.
        if (_originalColorsCached)
            return;

        if (Name != null)
            _nameOriginalColor = Name.color;

        if (Time != null)
            _timeOriginalColor = Time.color;

        _originalColorsCached = true;
    }

    public void SetupEntry(LeaderboardEntry entry, int friendRankIndex, string displayText)
    {
        CacheOriginalColors();

        if (Name != null)
        {
            Name.text = entry.User.Name;
        }

        if (Time != null)
        {
            Time.text = displayText;
        }

        if (Medal_Gold != null)
        {
            // friendRankIndex is zero-based: 0 is gold, 1 silver and 2 bronze, and any other value
            // shows no medal.
            Medal_Gold.SetActive(friendRankIndex == 0);
        }

        if (Medal_Silver != null)
        {
            Medal_Silver.SetActive(friendRankIndex == 1);
        }

        if (Medal_Bronze != null)
        {
            Medal_Bronze.SetActive(friendRankIndex == 2);
        }

        var isCurrentPlayer = entry.User.Id == SteamClient.SteamId;

        if (ItsMeBg != null)
        {
            ItsMeBg.SetActive(isCurrentPlayer);
        }

        if (Name != null)
        {
            Name.color = isCurrentPlayer ? Color.white : _nameOriginalColor;
        }

        if (Time != null)
        {
            Time.color = isCurrentPlayer ? Color.white : _timeOriginalColor;
        }

        LoadAvatar(entry.User.Id).Forget();
    }

    public static string FormatTime(int milliseconds)
    {
        if (milliseconds < 0)
            milliseconds = 0;

        var time = TimeSpan.FromMilliseconds(milliseconds);

        // Hours appear only from one hour up: 3,723,456 ms gives 1:02:03.456, while 65,432 ms
        // gives 01:05.432.
        return time.TotalHours >= 1
            ? $"{(int)time.TotalHours}:{time.Minutes:D2}:{time.Seconds:D2}.{time.Milliseconds:D3}"
            : $"{time.Minutes:D2}:{time.Seconds:D2}.{time.Milliseconds:D3}";
    }

    public static string FormatTime(float seconds)
    {
        if (seconds < 0f)
            seconds = 0f;

        // Rounds to the nearest millisecond, so 1.5 s becomes 1500 and then 00:01.500.
        return FormatTime((int)Math.Round(seconds * 1000d));
    }

    private async UniTaskVoid LoadAvatar(SteamId steamId)
    {
        if (AvatarImage == null)
            return;

        try
        {
            var avatar = await SteamFriends.GetMediumAvatarAsync(steamId);

            // The row may be destroyed during the await. Unity's == reports a destroyed object as
            // null, so nothing is assigned then.
            if (this == null || AvatarImage == null || avatar == null)
                return;

            AvatarImage.sprite = ToSprite(avatar.Value);
        }
        catch (Exception exception)
        {
            Debug.LogWarning($"Failed to load Steam avatar: {exception.Message}");
        }
    }

    private static Sprite ToSprite(Steamworks.Data.Image image)
    {
        var width = (int)image.Width;
        var height = (int)image.Height;
        var pixels = new Color32[width * height];

        for (var y = 0; y < height; y++)
        {
            for (var x = 0; x < width; x++)
            {
                // Texture row y takes source row height - 1 - y, which flips the image vertically;
                // with height 64, row 0 gets source row 63.
                var pixel = image.GetPixel(x, height - y - 1);
                pixels[y * width + x] = new Color32(pixel.r, pixel.g, pixel.b, pixel.a);
            }
        }

        var texture = new Texture2D(width, height, TextureFormat.RGBA32, false);
        texture.SetPixels32(pixels);
        texture.Apply();

        return Sprite.Create(texture, new Rect(0f, 0f, width, height), new Vector2(0.5f, 0.5f));
    }
}
