/*
 * Loads a CSV of translations once into a static table and serves lookups by key for the current
 * language. The first Awake fills the table. The header row names the languages from its fourth
 * column on, and each later row gives an id in column one and one text per language. getString
 * uppercases the key, picks the language through getCurrentLanguage, and falls back to English
 * when that language is missing or empty; an unknown key comes back uppercased after a warning. In
 * the editor, the inspector settings can force a preferred language. The table stays null until an
 * Awake has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine;

public class LocalizedString : MonoBehaviour
{
    public TextAsset textData;
    private static Dictionary<string, Dictionary<string, string>> dict;

    [Tooltip("テスト用に他の言語に切り替えられます")]
    public SystemLanguage preferredLanguage;

    [Tooltip("preferredLanguage を使用するか？")]
    public bool forcePreferredLanguage;

    static SystemLanguage _preferredLanguage;
    static bool _forcePreferredLanguage;

    public static string getString(string key)
    {
        if (string.IsNullOrEmpty(key))
            return string.Empty;

        // Keys are uppercased here but stored as written in the CSV, so only ids written in
        // uppercase can be found.
        key = key.ToUpper();

        if (!dict.ContainsKey(key))
        {
            Debug.LogWarningFormat("キー{0}が定義されていません", key);
            return key;
        }

        var langTable = dict[key];
        var lang = getCurrentLanguage().ToString();

        if (!langTable.ContainsKey(lang))
        {
            Debug.LogWarningFormat("{0}は{1}に対応していません", key, lang);
            return langTable[SystemLanguage.English.ToString()];
        }

        var str = langTable[lang];

        if (string.IsNullOrEmpty(str))
        {
            Debug.LogWarningFormat("{0}は{1}に翻訳されていないので英語を返します", key, lang);
            return langTable[SystemLanguage.English.ToString()];
        }

        return langTable[lang];
    }

    //端末の言語設定を返却する
    public static SystemLanguage getCurrentLanguage()
    {
        if (Application.isEditor && _forcePreferredLanguage)
        {
            return _preferredLanguage;
        }

        return getSystemLanguageWithFix();
    }

    //Android 設定アプリ 一般→言語と入力→言語 開いて変更
    //iOS 設定→一般→言語と地域→iPhoneの使用言語 から変更
    [DllImport("__Internal")]
    private static extern string CurIOSLang();

    private void Awake()
    {
        // dict is static, so only the first instance loads; later instances' textData and language
        // settings are ignored.
        if (dict != null) return;

        _preferredLanguage = preferredLanguage;
        _forcePreferredLanguage = forcePreferredLanguage;

        dict = new Dictionary<string, Dictionary<string, string>>();

        var csv = CSVReader.LoadFromString(textData.text);
        // Header language names must match SystemLanguage.ToString() values, e.g. "English",
        // because getString looks them up that way.
        var langs = csv[0].
            Skip(3).
            ToList();

        csv.
            Skip(1).
            ToList().
            ForEach(values => {
                var id = values[0];
                var translations = new Dictionary<string, string>();

                for (var i = 0; i < langs.Count; i++)
                {
                    var lang = langs[i];

                    // A cell for language i exists only if the row has at least i + 4 values. For
                    // example, a 5-value row with 4 languages fills the first two from cells 3 and
                    // 4 and gives the other two the id itself.
                    if (values.Count >= i + 4)
                    {
                        translations[lang] = values[i + 3];
                    }
                    else
                    {
                        translations[lang] = id;
                    }
                }

                dict[id] = translations;
            }
            );

        print("LocalizedString 初期化されました。");
    }

    private static SystemLanguage getSystemLanguageWithFix()
    {
        var language = Application.systemLanguage;

        // Only an iPhone player reporting plain Chinese is resolved further, through the native
        // language code.
        if (Application.platform == RuntimePlatform.IPhonePlayer &&
            language == SystemLanguage.Chinese)
        {
            // このままだと Chinese が返ってきてしまう端末がある。その場合は language コードから取得する
            // iPod touch 第5世代 で確認済み。iPhone は未確認

            var code = CurIOSLang();
            // A code starting "zh-Hans" means Simplified; any other code is treated as
            // Traditional.
            if (code.StartsWith("zh-Hans"))
            {
                return SystemLanguage.ChineseSimplified;
            }
            else
            {
                return SystemLanguage.ChineseTraditional;
            }
        }
        else
        {
            return language;
        }
    }
}
