using System;
using System.Text.RegularExpressions;
using HarmonyLib;

namespace PolaroidCompany {
    // 한국어·중국어·일본어 이름은 터미널 키보드로 칠 수 없으므로, 라틴 문자 별칭으로도 사고 볼 수 있게 한다
    [HarmonyPatch(typeof(Terminal), "ParsePlayerSentence")]
    internal static class TerminalAlias {
        // The English cam_name's first word, lower case. Lang gives no way to read the English
        // text whatever the set language, so it is written here.
        const string Alias = "polaroid";

        [HarmonyPrefix]
        static void Prefix(ref string sentence) {
            var item = Plugin.CameraItem;
            if (sentence == null || item == null) return;
            string name = item.itemName;
            // When the shown name already starts with the alias (English), the terminal finds it
            // by itself; replacing would turn "polaroid camera" into "Polaroid Camera camera".
            if (name.Split(' ')[0].Equals(Alias, StringComparison.OrdinalIgnoreCase)) return;
            sentence = Regex.Replace(sentence, @"\b" + Alias + @"\b", m => name, RegexOptions.IgnoreCase);
        }
    }
}
