/*
 * Turns key presses into shortcut text made of modifiers and one key joined by '+'. It also parses
 * that text into a Key and KeyModifier flags, and compares and groups shortcuts.
 * TryParseShortcutText is the single parser behind IsEqualTo, TryParseShortcut and
 * SetValidShortcutFromKeyEvent, so a shortcut counts as valid only if its text parses. KeyToString
 * picks the token written for each pressed key, and TryParseKey reads tokens back.
 */
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Model;
using RenraNix.Handlers.Interfaces;
using RenraNix.Helpers;
using System.Windows.Input;

namespace RenraNix.Extensions;

public static class ShortcutExtensions
{
    /// <summary>
    /// LOCAL_ONLY matches non-global shortcuts, GLOBAL_ONLY matches global ones, and
    /// ALL_SHORTCUTS matches every shortcut.
    /// </summary>
    public static bool BelongToGroup(this ShortcutModel shortcut, ShortcutsGroup group)
    {
        return group switch
        {
            ShortcutsGroup.ALL_SHORTCUTS => true,
            ShortcutsGroup.LOCAL_ONLY when shortcut.IsGlobal is false => true,
            ShortcutsGroup.GLOBAL_ONLY when shortcut.IsGlobal => true,
            _ => false,
        };
    }

    /// <summary>
    /// Key.System is included because WPF reports Alt presses as Key.System.
    /// </summary>
    public static bool IsAltKey(this Key key)
    {
        return key switch
        {
            Key.LeftAlt or Key.RightAlt or Key.System => true,
            _ => false
        };
    }

    /// <summary>
    /// Compares parsed keys and modifier flags rather than text, so modifier order and letter case
    /// do not matter. If either text fails to parse the result is false, even for identical texts.
    /// </summary>
    public static bool IsEqualTo(this ShortcutModel shortcut1, ShortcutModel? shortcut2, bool checkShortcutType = false)
    {
        if (shortcut2 is null) return false;

        if(checkShortcutType && shortcut2.ShortcutType != shortcut1.ShortcutType)
        {
            return false;
        }

        var parseSuccessfull1 = shortcut1.TryParseShortcut(out var key1, out var keyModifier1);
        var parseSuccessfull2 = shortcut2.TryParseShortcut(out var key2, out var keyModifier2);
        if(parseSuccessfull1 is false || parseSuccessfull2 is false)
        {
            return false;
        }

        return key1 == key2 && keyModifier1 == keyModifier2;
    }

    /// <summary>
    /// Both Ctrl keys give one name, and likewise for Alt, Shift and Win. Decimal gives the current
    /// culture's decimal separator, and any other key goes through GetKeyString.
    /// </summary>
    public static string KeyToString(Key key)
    {
        return key switch
        {
            Key.LeftCtrl or Key.RightCtrl => "Ctrl",
            var altKey when IsAltKey(altKey) => "Alt",
            Key.LeftShift or Key.RightShift => "Shift",
            Key.LWin or Key.RWin => "Win",
            Key.OemComma => ",",
            Key.OemPeriod => ".",
            Key.Decimal => AppCulture.CurrentCulture.NumberFormat.NumberDecimalSeparator,
            _ => GetKeyString(key),
        };
    }

    /// <summary>
    /// A one-character name is lowercased, so Key.A gives "a". Longer names go through
    /// StringUtil.FirstLetterToUpper.
    /// </summary>
    private static string GetKeyString(Key key)
    {
        var keyString = key.ToString();
        if(keyString.Length == 1)
        {
            return keyString.ToLower();
        }

        return StringUtil.FirstLetterToUpper(keyString);
    }

    /// <summary>
    /// The new token is appended after a '+' and kept only if the whole text still parses. For
    /// example, a second plain key pressed after a complete modifier-plus-key shortcut is dropped,
    /// because only one key may follow the modifiers.
    /// </summary>
    public static void SetValidShortcutFromKeyEvent(this ShortcutModel shortcut, Key key)
    {
        if(key is Key.Back or Key.Delete)
        {
            shortcut.Text = string.Empty;
            return;
        }

        var keyString = KeyToString(key);
        // An empty shortcut may only start with a token that parses as a KeyModifier, so a plain
        // key pressed first is ignored.
        if (string.IsNullOrEmpty(shortcut.Text) && !Enum.TryParse<KeyModifier>(keyString.Trim(), ignoreCase: true, out _))
        {
            return;
        }

        var transparentShortcutText = (shortcut.IsEmpty) ?
            keyString :
            $"{shortcut.Text}{'+'}{keyString}";

        if (TryParseShortcutText(transparentShortcutText, out var _, out var _))
        {
            shortcut.Text = transparentShortcutText;
        }
    }

    public static HotKey ToHotKey(this ShortcutModel shortcut, Action<HotKey> handlerAction, bool register = true)
    {
        return new HotKey(shortcut, handlerAction, register);
    }

    /// <summary>
    /// Trims the input and maps "," and "." to OemComma and OemPeriod before parsing the Key name
    /// case-insensitively. Blank input fails and leaves Key.None.
    /// </summary>
    public static bool TryParseKey(string keyAsString, out Key key)
    {
        key = Key.None;

        if (string.IsNullOrWhiteSpace(keyAsString))
        {
            return false;
        }

        keyAsString = keyAsString.Trim();

        if (keyAsString == ",")
        {
            keyAsString = Key.OemComma.ToString();
        }
        else if (keyAsString == ".")
        {
            keyAsString = Key.OemPeriod.ToString();
        }

        if (Enum.TryParse<Key>(keyAsString, ignoreCase: true, out var _key))
        {
            key = _key;
            return true;
        }

        return false;
    }

    public static bool TryParseShortcut(this ShortcutModel shortcut, out Key key, out KeyModifier keyModifier)
    {
        return TryParseShortcutText(shortcut.Text, out key, out keyModifier);
    }

    /// <param name="splitteChar">
    ///     Shortcut string is consisted of key modifers and a key
    ///     preferably it should be split by plus (+)
    /// </param>
    private static bool TryParseShortcutText(string shortcutText, out Key key, out KeyModifier keyModifier, char splitteChar = '+')
    {
        // Leading parts must be modifiers, each used at most once, and at most one key may follow
        // them as the last part; Tab is never accepted. With M1 and M2 as modifier names,
        // "M1+M2+K" gives M1|M2 with key K. "M1+K+L" fails because K is not the last part, a lone
        // "K" gives K with no modifier, and modifiers alone succeed with Key.None.
        key = Key.None;
        keyModifier = KeyModifier.None;

        if (string.IsNullOrWhiteSpace(shortcutText))
        {
            return false;
        }

        // Blank parts are dropped, so doubled or trailing separators are tolerated, and a literal
        // '+' can never be the key.
        var shortcutSplitted = shortcutText.Split(splitteChar)
            .Where(x => !string.IsNullOrWhiteSpace(x))
            .ToList();

        if (shortcutSplitted is null || shortcutSplitted.Count == 0)
        {
            return false;
        }

        var modifierIndex = 0;
        while (modifierIndex < shortcutSplitted.Count)
        {
            var isKeyModifier = Enum.TryParse<KeyModifier>(shortcutSplitted[modifierIndex].Trim(), ignoreCase: true, out var _keyModifier);

            //We allow single key shortcuts like F3 can have hotkey, ignoring Tab
            if (isKeyModifier is false && modifierIndex == 0 && shortcutSplitted.Count == 1 &&
                Enum.TryParse<Key>(shortcutSplitted[modifierIndex].Trim(), ignoreCase: true, out var _key) && _key != Key.Tab)
            {
                key = _key;
                return true;
            }

            // A non-modifier first part is allowed only when it is the whole shortcut, which the
            // branch above has just tried.
            if (isKeyModifier is false && modifierIndex == 0 && shortcutSplitted.Count != 1)
            {
                return false;
            }

            if (isKeyModifier is false)
            {
                break;
            }

            //We don't accept duplicate modifiers
            modifierIndex++;
            if (keyModifier == KeyModifier.None)
            {
                keyModifier = _keyModifier;
            }
            else
            {
                // A repeated modifier, such as M1 twice, rejects the whole text and resets both
                // outputs.
                if (keyModifier.HasFlag(_keyModifier))
                {
                    keyModifier = KeyModifier.None;
                    key = Key.None;
                    return false;
                }
                else
                {
                    keyModifier = keyModifier | _keyModifier;
                }
            }
        }

        //We only have modifiers
        if (modifierIndex >= shortcutSplitted.Count)
        {
            return true;
        }

        // The one remaining part must be the last part and must parse as a key other than Tab.
        if (modifierIndex == shortcutSplitted.Count - 1 && TryParseKey(shortcutSplitted[modifierIndex], out var _keyyy) && _keyyy != Key.Tab)
        {
            key = _keyyy;
            return true;
        }

        keyModifier = KeyModifier.None;
        key = Key.None;
        return false;
    }
}
