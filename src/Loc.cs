/*
 * Keeps a six-language string table and renders text in the active language in two stages. While
 * data is gathered, callers build language-neutral strings with K, N and Dt, which wrap a key, a
 * number or a date in private-use marker characters. Later, X walks such a string through Parse,
 * looks each key up with T, and formats numbers and dates with Num and the active Culture. Lang
 * and Culture are shared static state changed only by Set, which runs first on Detect's result in
 * the static constructor and later from callers. Save writes the current choice so the next Detect
 * finds it, and because markers are resolved only in X, one built string can be rendered again
 * after the language changes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;

namespace AtlasNebula
{
    // Interface languages: English, French, Spanish, German, Russian and Chinese.
    // A table holds every string in all 6 languages and, when we show a string, we return
    // the version that matches the active language. For numbers and dates we use the
    // conventions of that language's culture (decimal comma, thousands separator,
    // day/month order) - that's why each string can carry embedded format codes
    // which are resolved at render time, after the user picks a language.
    internal static class Loc
    {
        /// <summary>
        /// Codes, Labels and Cultures are parallel arrays indexed by the language number held in
        /// Lang, and that same index picks the column in every Table entry. A takes exactly six
        /// strings in this order, so adding a language means extending all three arrays, A's
        /// parameters and every A call together. Codes is also the text Save writes and Detect
        /// matches.
        /// </summary>
        public static readonly string[] Codes = { "en", "fr", "es", "de", "ru", "zh" };
        /// <summary>
        /// Display label for each language, at the same index as its entry in Codes.
        /// </summary>
        public static readonly string[] Labels = { "EN", "FR", "ES", "DE", "RU", "中文" };
        /// <summary>
        /// Culture names handed to CultureInfo in Set; a failed construction falls back to the
        /// invariant culture rather than to another entry here.
        /// </summary>
        private static readonly string[] Cultures = { "en-US", "fr-FR", "es-ES", "de-DE", "ru-RU", "zh-CN" };
        /// <summary>
        /// Used wherever text must round-trip regardless of user settings: writing numbers and
        /// dates into markers, parsing them back in Parse, and as the last-resort Culture in Set.
        /// </summary>
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        // Inline format-code markers inside a string (private-use characters, so they
        // don't collide with real text):
        //   KS + name (+ AS + arg)* + KE   a translated key (args may themselves be codes)
        //   NS + fmt + NSEP + value-R + NS a number, localized
        //   DS + yyyy-MM-dd + DS           a date, localized
        private const char KS = '\uE000', NS = '\uE001', NSEP = '\uE002', AS = '\uE003',
                           KE = '\uE004', DS = '\uE005';

        /// <summary>
        /// Index into Codes and into each Table entry; only Set assigns it, and Set clamps it into
        /// 0..5 first.
        /// </summary>
        public static int Lang { get; private set; }
        /// <summary>
        /// Drives Num, date markers and DateTimeShort; it always changes together with Lang inside
        /// Set.
        /// </summary>
        public static CultureInfo Culture { get; private set; }
        /// <summary>
        /// Index 5 is where zh sits in Codes, so this test must change if the arrays are reordered.
        /// </summary>
        public static bool IsZh { get { return Lang == 5; } }

        /// <summary>
        /// Static field initializers, including the empty Table and the language arrays, run before
        /// this body, so Init can fill Table and Set can index Codes and Cultures here. Init runs
        /// first, so every key is registered before any other member of the type can be used.
        /// </summary>
        static Loc()
        {
            // fill the translation table, then pick the language
            _init = Init();
            // Detect only returns an index found in Codes or 0, so Set's range check never
            // triggers on this path.
            Set(Detect());
        }

        /// <summary>
        /// Switches the language for every later T and X call; text already resolved stays in the
        /// old language and must be produced again from its marker form by calling X.
        /// </summary>
        public static void Set(int lang)
        {
            // Any out-of-range number, such as -1 or 6, falls back to English at index 0.
            if (lang < 0 || lang >= Codes.Length) lang = 0;
            Lang = lang;
            // If the culture cannot be created on this machine, numbers and dates use invariant
            // formatting while table text still comes from the chosen language's column.
            try { Culture = new CultureInfo(Cultures[lang]); }
            catch { Culture = Inv; }
        }

        /// <summary>
        /// Returns a language index. The saved Language value wins when it is one of Codes;
        /// otherwise the UI culture's two-letter code is used when it is one of Codes; otherwise
        /// the result is 0.
        /// </summary>
        private static int Detect()
        {
            // an explicit user choice first, then the system language, then English
            try
            {
                // Any registry failure, including an unreadable key, is swallowed and detection
                // continues with the system language.
                using (RegistryKey k = Registry.CurrentUser.OpenSubKey(@"Software\AtlasNebula"))
                {
                    // A missing key and a value that is not a string both give null here.
                    string saved = k == null ? null : k.GetValue("Language") as string;
                    // Codes holds no null, so null gives -1. Matching is exact and case-sensitive,
                    // so a stored FR would be ignored and detection would move on.
                    int idx = Array.IndexOf(Codes, saved);
                    if (idx >= 0) return idx;
                }
            }
            catch { }
            // For example, a UI culture of fr-CA gives fr, which is index 1.
            string c = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            int i = Array.IndexOf(Codes, c);
            if (i >= 0) return i;
            // These three two-letter codes map to Russian at index 4 instead of falling through to
            // English.
            if (c == "uk" || c == "be" || c == "kk") return 4;
            return 0;
        }

        /// <summary>
        /// Stores Codes[Lang] under the same key and value name Detect reads, so the choice
        /// survives a restart. Errors are swallowed, which leaves whatever value was saved before.
        /// </summary>
        public static void Save()
        {
            try
            {
                // CreateSubKey opens the key or creates it when absent, so the very first save
                // also works.
                using (RegistryKey k = Registry.CurrentUser.CreateSubKey(@"Software\AtlasNebula"))
                    k.SetValue("Language", Codes[Lang]);
            }
            catch { }
        }

        // ---- embedding markers (used while building strings) ------------------------------

        // a translated fragment; extra args may themselves be markers (they're resolved first)
        public static string K(string key, params object[] args)
        {
            // Builds KS and the key, then AS and the text of each argument, then KE; null
            // arguments become empty text. For example, K("slots_used", N(2), N(4)) wraps the key
            // around two number markers, and X later renders it as 2 of 4 used in English or 2 sur
            // 4 occupés in French. Each argument is frozen as its ToString text at build time, so
            // only marker arguments stay language-neutral.
            StringBuilder sb = new StringBuilder();
            sb.Append(KS).Append(key);
            // An argument containing AS or KE as plain text would end that argument early when
            // parsed, so only ordinary text or other markers belong here.
            foreach (object a in args) sb.Append(AS).Append(a == null ? "" : a.ToString());
            sb.Append(KE);
            return sb.ToString();
        }
        // a number, formatted with the active culture's thousands/decimal separators
        public static string N(double v, string fmt = "#,0")
        {
            // Writes NS, the format, NSEP, the value in round-trip form and NS again. For example,
            // N(1234.5, "#,0.0") stores 1234.5 and later renders as 1,234.5 under en-US or 1.234,5
            // under de-DE. The round-trip form lets Parse read back the same double, and the
            // invariant culture keeps a dot as the decimal point whatever the thread culture is.
            return NS + fmt + NSEP + v.ToString("R", Inv) + NS.ToString();
        }
        // a calendar date, shown in the active culture's short format (always yyyy-MM-dd underneath)
        public static string Dt(DateTime d) { return DS + d.ToString("yyyy-MM-dd", Inv) + DS; }

        // ---- resolution (called on the active language only) ------------------------------

        public static string T(string key, params object[] args)
        {
            // Takes the active column of the key's entry and falls back to English when that
            // column is null. An unknown key becomes its own pattern, so a missing entry shows the
            // raw key text. With Lang set to 1, T("slots_used", 2, 4) gives 2 sur 4 occupés.
            string[] r;
            string pattern = Table.TryGetValue(key, out r) ? (r[Lang] ?? r[0]) : key;
            // Without arguments the pattern is returned as is, so braces in it are never
            // interpreted.
            if (args.Length == 0) return pattern;
            // string.Format formats raw numeric arguments with the thread culture, not Culture. A
            // placeholder beyond the supplied arguments, or an unmatched brace, throws, and the
            // pattern is then returned with its placeholders unfilled.
            try { return string.Format(pattern, args); }
            catch { return pattern; }
        }

        // resolve embedded markers in a string, using the active culture for the localized bits
        public static string X(string s)
        {
            // Null passes straight through.
            if (s == null) return null;
            // Text with none of the three opening markers is returned as the same string without
            // parsing; AS, KE or NSEP on their own never start parsing.
            if (s.IndexOf(KS) < 0 && s.IndexOf(NS) < 0 && s.IndexOf(DS) < 0) return s;
            int i = 0;
            // i is passed by reference to every nested Parse call, so each level resumes exactly
            // where the inner one stopped.
            return Parse(s, ref i, false);
        }

        /// <summary>
        /// Recursive-descent walk over the marker grammar that copies plain characters and replaces
        /// each marker with its resolved text. At top level (inArg false) it reads to the end of s.
        /// Inside a key argument it stops before AS or KE and leaves i on that character for the
        /// caller.
        /// </summary>
        private static string Parse(string s, ref int i, bool inArg)
        {
            StringBuilder sb = new StringBuilder();
            while (i < s.Length)
            {
                char c = s[i];
                // This check comes before the marker branches, but a nested key's own KE is
                // consumed inside its KS branch, so only the outer argument's terminator ends this
                // level.
                if (inArg && (c == AS || c == KE)) break;
                if (c == KS)
                {
                    // Skip KS. The key name runs up to the next AS or KE, or to the end of the
                    // string if the marker is unterminated.
                    i++;
                    int st = i;
                    while (i < s.Length && s[i] != AS && s[i] != KE) i++;
                    string name = s.Substring(st, i - st);
                    var args = new List<object>();
                    // Each AS starts one argument, parsed recursively so numbers, dates and nested
                    // keys inside it are resolved before the outer pattern is formatted.
                    while (i < s.Length && s[i] == AS)
                    {
                        i++;
                        args.Add(Parse(s, ref i, true));
                    }
                    // A missing KE is tolerated; parsing simply stops at the end of the string.
                    if (i < s.Length && s[i] == KE) i++;
                    // The pattern receives already-resolved strings, so numbers inside arguments
                    // come out in Culture, not the thread culture.
                    sb.Append(T(name, args.ToArray()));
                }
                else if (c == NS)
                {
                    // The next NS after the opener closes the marker, so a number body cannot
                    // contain another NS.
                    int end = s.IndexOf(NS, i + 1);
                    // An unpaired NS is dropped by itself and the text after it is kept as
                    // ordinary characters.
                    if (end < 0) { i++; continue; }
                    // The body is fmt, NSEP, value; for N(2.5, "0.0") that is 0.0, NSEP, 2.5.
                    string body = s.Substring(i + 1, end - i - 1);
                    int sep = body.IndexOf(NSEP);
                    double v;
                    // When NSEP is absent or the value does not parse, nothing is appended and the
                    // whole marker vanishes from the output.
                    if (sep >= 0 && double.TryParse(body.Substring(sep + 1), NumberStyles.Float, Inv, out v))
                        sb.Append(Num(v, body.Substring(0, sep)));
                    // Continue after the closing NS whether or not a number was written.
                    i = end + 1;
                }
                else if (c == DS)
                {
                    // Same pairing rule as numbers: the next DS closes the date.
                    int end = s.IndexOf(DS, i + 1);
                    // An unpaired DS is dropped by itself, like an unpaired NS.
                    if (end < 0) { i++; continue; }
                    DateTime d;
                    // Only the exact yyyy-MM-dd form written by Dt is accepted, and anything else
                    // leaves the date out. Accepted dates use the culture's short date pattern,
                    // month first under en-US and day first under de-DE.
                    if (DateTime.TryParseExact(s.Substring(i + 1, end - i - 1), "yyyy-MM-dd",
                                               Inv, DateTimeStyles.None, out d))
                        sb.Append(d.ToString("d", Culture));
                    i = end + 1;
                }
                else { sb.Append(c); i++; }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Formats v with a .NET format string in the active culture. For example, Num(1234567,
        /// "#,0") gives 1,234,567 under en-US and 1.234.567 under de-DE. Parse calls it for every
        /// number marker, and a direct call gives the same separators without going through a
        /// marker.
        /// </summary>
        public static string Num(double v, string fmt)
        {
            // Some cultures (French) use a narrow no-break space (U+202F) as the thousands
            // separator; fold it into a regular non-breaking space so the value always
            // renders and stays on one line.
            return v.ToString(fmt, Culture).Replace('\u202F', '\u00A0');
        }
        /// <summary>
        /// General date with short time ("g") in the active culture. It is formatted at once rather
        /// than stored as a marker, so it does not follow a later Set.
        /// </summary>
        public static string DateTimeShort(DateTime d) { return d.ToString("g", Culture); }

        // translation table: key -> { en, fr, es, de, ru, zh }
        private static readonly bool _init;
        /// <summary>
        /// Maps each key to six strings in Codes order. Keys use the default case-sensitive
        /// comparer, and T treats any key not found here as literal text.
        /// </summary>
        private static readonly Dictionary<string, string[]> Table = new Dictionary<string, string[]>();
        /// <summary>
        /// Assigns through the indexer, so registering the same key twice silently keeps the later
        /// call's strings.
        /// </summary>
        private static void A(string k, string en, string fr, string es, string de, string ru, string zh)
        { Table[k] = new string[] { en, fr, es, de, ru, zh }; }

        /// <summary>
        /// Registers every key; it runs inside the static constructor and returns true to
        /// initialize _init. T formats whichever column is active with the same argument list, so
        /// each placeholder {0}, {1} or {2} used in one column should be served by the arguments
        /// given for all of them. Otherwise the active column comes back with unfilled
        /// placeholders.
        /// </summary>
        static bool Init()
        {
            // ---- application chrome
            A("app_title", "ATLAS NEBULA", "ATLAS NEBULA", "ATLAS NEBULA", "ATLAS NEBULA", "АТЛАС НЕБУЛА", "ATLAS NEBULA");
            // Most columns repeat the same text; a column differs only where that language writes
            // the name differently.
            A("app_name", "Atlas Nebula", "Atlas Nebula", "Atlas Nebula", "Atlas Nebula", "Атлас Небула", "Atlas Nebula");
            A("tagline", "HARDWARE DIAGNOSTICS  ·  SYSTEM SCANNER", "DIAGNOSTIC MATÉRIEL  ·  SCANNER SYSTÈME", "DIAGNÓSTICO DE HARDWARE  ·  ESCÁNER DEL SISTEMA", "HARDWARE-DIAGNOSE  ·  SYSTEMSCANNER", "ДИАГНОСТИКА  ЖЕЛЕЗА  ·  СКАНЕР  СИСТЕМЫ", "硬件诊断  ·  系统扫描");
            A("status_title", "SYSTEM HEALTH", "ÉTAT DU SYSTÈME", "ESTADO DEL SISTEMA", "SYSTEMZUSTAND", "СОСТОЯНИЕ СИСТЕМЫ", "系统状态");
            A("mode_laptop_b", "LAPTOP", "PORTABLE", "PORTÁTIL", "LAPTOP", "НОУТБУК", "笔记本");
            A("mode_pc_b", "DESKTOP", "ORDINATEUR", "SOBREMESA", "DESKTOP-PC", "КОМПЬЮТЕР", "台式机");
            A("mode_pc", "PC", "PC", "PC", "PC", "ПК", "台式机");
            A("mode_laptop", "LAPTOP", "PORTABLE", "PORTÁTIL", "LAPTOP", "НОУТБУК", "笔记本");
            A("mode_pc_t", "Desktop", "Ordinateur de bureau", "Sobremesa", "Desktop-PC", "Компьютер", "台式机");
            A("mode_laptop_t", "Laptop", "Portable", "Portátil", "Laptop", "Ноутбук", "笔记本");
            A("v_excellent", "EXCELLENT", "EXCELLENT", "EXCELENTE", "AUSGEZEICHNET", "ОТЛИЧНО", "优秀");
            A("v_good", "GOOD", "BON", "BUENO", "GUT", "ХОРОШО", "良好");
            A("v_issues", "HAS ISSUES", "À SURVEILLER", "HAY PROBLEMAS", "AUFFÄLLIG", "ЕСТЬ ВОПРОСЫ", "存在问题");
            A("v_attention", "NEEDS ATTENTION", "ATTENTION REQUISE", "REQUIERE ATENCIÓN", "HANDLUNGSBEDARF", "НУЖНО ВНИМАНИЕ", "需要注意");
            A("of100", "OF 100", "SUR 100", "DE 100", "VON 100", "ИЗ 100", "满分 100");
            A("no_issues", "No problems found — the hardware is in good shape", "Aucun problème détecté — le matériel est en bon état", "No se encontraron problemas: el hardware está en buen estado", "Keine Probleme gefunden – die Hardware ist in Ordnung", "Проблем не обнаружено — железо в порядке", "未发现问题——硬件状态良好");
            // Takes one argument already formatted as text. A raw DateTime passed here would be
            // formatted by string.Format with the thread culture rather than Culture.
            A("scan_at", "Scanned {0}", "Analyse du {0}", "Escaneado el {0}", "Scan vom {0}", "Скан от {0}", "扫描时间 {0}");
            A("scanning", "SCANNING SYSTEM", "ANALYSE DU SYSTÈME", "ESCANEANDO EL SISTEMA", "SYSTEM WIRD GESCANNT", "СКАНИРОВАНИЕ СИСТЕМЫ", "正在扫描系统");
            A("btn_refresh", "REFRESH", "ACTUALISER", "ACTUALIZAR", "NEU SCANNEN", "ОБНОВИТЬ", "刷新");
            A("btn_png", "SNAPSHOT", "CAPTURE", "CAPTURA", "BILD", "СНИМОК", "截图");
            A("btn_txt", "REPORT", "RAPPORT", "INFORME", "BERICHT", "ОТЧЁТ", "报告");
            A("toast_png", "Snapshot saved to the desktop", "Capture enregistrée sur le bureau", "Captura guardada en el escritorio", "Bild auf dem Desktop gespeichert", "Снимок сохранён на рабочий стол", "截图已保存到桌面");
            A("toast_txt", "Full report saved to the desktop", "Rapport complet enregistré sur le bureau", "Informe completo guardado en el escritorio", "Vollständiger Bericht auf dem Desktop gespeichert", "Полный отчёт сохранён на рабочий стол", "完整报告已保存到桌面");
            A("toast_err", "Could not save: {0}", "Échec de l'enregistrement : {0}", "No se pudo guardar: {0}", "Speichern fehlgeschlagen: {0}", "Не удалось сохранить: {0}", "保存失败：{0}");
            A("scan_error", "Scan error: {0}", "Erreur d'analyse : {0}", "Error de escaneo: {0}", "Scanfehler: {0}", "Ошибка сканирования: {0}", "扫描错误：{0}");
            A("err_generic", "An error occurred:", "Une erreur s'est produite :", "Se produjo un error:", "Ein Fehler ist aufgetreten:", "Произошла ошибка:", "发生错误：");
            A("snapshot_file", "Atlas Nebula", "Atlas Nebula", "Atlas Nebula", "Atlas Nebula", "Атлас Небула", "Atlas Nebula");

            // ---- scan progress steps
            A("st_prep", "Preparing", "Préparation", "Preparando", "Vorbereitung", "Подготовка", "准备中");
            // Step labels have no placeholders, so T returns them without calling string.Format.
            A("st_system", "System and chassis", "Système et boîtier", "Sistema y chasis", "System und Gehäuse", "Система и корпус", "系统与机箱");
            A("st_cpu", "Processor", "Processeur", "Procesador", "Prozessor", "Процессор", "处理器");
            A("st_gpu", "Graphics card", "Carte graphique", "Tarjeta gráfica", "Grafikkarte", "Видеокарта", "显卡");
            A("st_ram", "Memory", "Mémoire", "Memoria", "Arbeitsspeicher", "Оперативная память", "内存");
            A("st_disk", "Drives and SMART", "Disques et SMART", "Discos y SMART", "Laufwerke und SMART", "Накопители и SMART", "硬盘与 SMART");
            A("st_bat", "Battery", "Batterie", "Batería", "Akku", "Батарея", "电池");
            A("st_board", "Motherboard", "Carte mère", "Placa base", "Mainboard", "Материнская плата", "主板");
            A("st_os", "Operating system", "Système d'exploitation", "Sistema operativo", "Betriebssystem", "Операционная система", "操作系统");
            A("st_mon", "Displays", "Écrans", "Monitores", "Bildschirme", "Мониторы", "显示器");
            A("st_net", "Network", "Réseau", "Red", "Netzwerk", "Сеть", "网络");
            A("st_done", "Done", "Terminé", "Listo", "Fertig", "Готово", "完成");

            // ---- device tiles: titles + spec labels
            A("sec_cpu", "PROCESSOR", "PROCESSEUR", "PROCESADOR", "PROZESSOR", "ПРОЦЕССОР", "处理器");
            A("sec_gpu", "GRAPHICS CARD", "CARTE GRAPHIQUE", "TARJETA GRÁFICA", "GRAFIKKARTE", "ВИДЕОКАРТА", "显卡");
            A("sec_ram", "MEMORY (RAM)", "MÉMOIRE VIVE", "MEMORIA RAM", "ARBEITSSPEICHER", "ОПЕРАТИВНАЯ ПАМЯТЬ", "内存");
            A("sec_disk", "STORAGE", "STOCKAGE", "ALMACENAMIENTO", "LAUFWERKE", "НАКОПИТЕЛИ", "存储");
            A("sec_bat", "BATTERY", "BATTERIE", "BATERÍA", "AKKU", "БАТАРЕЯ", "电池");
            A("sec_board", "MOTHERBOARD", "CARTE MÈRE", "PLACA BASE", "MAINBOARD", "МАТЕРИНСКАЯ ПЛАТА", "主板");
            A("sec_os", "SYSTEM", "SYSTÈME", "SISTEMA", "SYSTEM", "СИСТЕМА", "系统");
            A("sec_mon", "DISPLAYS", "ÉCRANS", "MONITORES", "BILDSCHIRME", "МОНИТОРЫ", "显示器");
            A("sec_net", "NETWORK", "RÉSEAU", "RED", "NETZWERK", "СЕТЬ", "网络");
            A("sum_gpu", "GRAPHICS", "GRAPHISME", "GRÁFICOS", "GRAFIK", "ГРАФИКА", "图形");
            A("sum_ram", "MEMORY", "MÉMOIRE", "MEMORIA", "SPEICHER", "ПАМЯТЬ", "内存");

            // ---- units
            A("GB", "GB", "Go", "GB", "GB", "ГБ", "GB");
            // Units are separate keys so they can be looked up or embedded as K markers; French,
            // for instance, writes Go and To where English writes GB and TB.
            A("TB", "TB", "To", "TB", "TB", "ТБ", "TB");
            A("MB", "MB", "Mo", "MB", "MB", "МБ", "MB");
            A("KB", "KB", "Ko", "KB", "KB", "КБ", "KB");
            A("GHz", "GHz", "GHz", "GHz", "GHz", "ГГц", "GHz");
            A("MHz", "MHz", "MHz", "MHz", "MHz", "МГц", "MHz");
            A("Hz", "Hz", "Hz", "Hz", "Hz", "Гц", "Hz");
            // Upper-case variant of Hz kept as its own key, since T never changes the case of a
            // pattern.
            A("HZB", "HZ", "HZ", "HZ", "HZ", "ГЦ", "HZ");
            A("W", "W", "W", "W", "W", "Вт", "W");
            A("V", "V", "V", "V", "V", "В", "V");
            A("mWh", "mWh", "mWh", "mWh", "mWh", "мВт·ч", "mWh");
            A("Gbps", "Gbit/s", "Gbit/s", "Gbit/s", "Gbit/s", "Гбит/с", "Gbit/s");
            A("Mbps", "Mbit/s", "Mbit/s", "Mbit/s", "Mbit/s", "Мбит/с", "Mbit/s");
            // Only some columns translate this unit; the rest reuse the English abbreviation.
            A("rpm", "RPM", "tr/min", "RPM", "U/min", "об/мин", "转/分");

            // ---- time spans
            A("hours", "{0} h", "{0} h", "{0} h", "{0} Std.", "{0} ч", "{0} 小时");
            // {0} is the hour count and {1} the approximate number of days; both keep the same
            // order in every column, while the unit words differ.
            A("hours_days", "{0} h (~{1} days)", "{0} h (~{1} jours)", "{0} h (~{1} días)", "{0} Std. (~{1} Tage)", "{0} ч (~{1} дн.)", "{0} 小时（约 {1} 天）");
            A("hours_years", "{0} h (~{1} years)", "{0} h (~{1} ans)", "{0} h (~{1} años)", "{0} Std. (~{1} Jahre)", "{0} ч (~{1} г.)", "{0} 小时（约 {1} 年）");
            // Three placeholders in day, hour, minute order; span_h and span_m cover shorter spans
            // with fewer arguments.
            A("span_d", "{0} d {1} h {2} min", "{0} j {1} h {2} min", "{0} d {1} h {2} min", "{0} T. {1} Std. {2} Min.", "{0} дн. {1} ч {2} мин", "{0} 天 {1} 小时 {2} 分钟");
            A("span_h", "{0} h {1} min", "{0} h {1} min", "{0} h {1} min", "{0} Std. {1} Min.", "{0} ч {1} мин", "{0} 小时 {1} 分钟");
            A("span_m", "{0} min", "{0} min", "{0} min", "{0} Min.", "{0} мин", "{0} 分钟");

            // ---- generic words
            A("of", "{0} of {1}", "{0} sur {1}", "{0} de {1}", "{0} von {1}", "{0} из {1}", "{0} / {1}");
            // The French and Spanish columns differ in gender between this entry and on, which is
            // why they are separate keys with identical English.
            A("enabled", "Enabled", "Activée", "Activada", "Aktiviert", "Включена", "已启用");
            A("on", "On", "Activé", "Activado", "Ein", "Включён", "已开启");
            A("off", "Off", "Désactivé", "Desactivado", "Aus", "Выключен", "已关闭");
            A("none", "None", "Aucune", "Ninguno", "Keine", "Нет", "无");
            A("present", "Present", "Présent", "Presente", "Vorhanden", "Есть", "有");
            A("version", "Version {0}", "Version {0}", "Versión {0}", "Version {0}", "Версия {0}", "版本 {0}");
            // {0} is the first item and {1} the count of the rest; some columns put their word
            // before the count, which works because the placeholders are positional.
            A("and_more", "{0} + {1} more", "{0} + {1} autre(s)", "{0} + {1} más", "{0} + {1} weitere", "{0} + ещё {1}", "{0} + 另外 {1} 个");
            A("admin_issue", "Running without administrator rights: some data (SMART, battery) may be unavailable", "Lancé sans droits d'administrateur : certaines données (SMART, batterie) peuvent manquer", "Ejecutado sin derechos de administrador: algunos datos (SMART, batería) pueden no estar disponibles", "Ohne Administratorrechte gestartet: einige Daten (SMART, Akku) sind evtl. nicht verfügbar", "Запущено без прав администратора: часть данных (SMART, батарея) может быть недоступна", "未以管理员身份运行：部分数据（SMART、电池）可能无法获取");

            // ---- CPU
            A("sockets", "{0} SOCKETS", "{0} SOCKETS", "{0} ZÓCALOS", "{0} SOCKEL", "{0} СОКЕТА", "{0} 路");
            A("cpu_unknown", "Unknown processor", "Processeur inconnu", "Procesador desconocido", "Unbekannter Prozessor", "Неизвестный процессор", "未知处理器");
            A("cores_threads", "Cores / threads", "Cœurs / threads", "Núcleos / hilos", "Kerne / Threads", "Ядра / потоки", "核心 / 线程");
            A("base_clock", "Base clock", "Fréquence de base", "Frecuencia base", "Basistakt", "Базовая частота", "基础频率");
            A("cache", "Cache", "Cache", "Caché", "Cache", "Кэш", "缓存");
            A("socket", "Socket", "Socket", "Zócalo", "Sockel", "Сокет", "插槽");
            A("arch", "Architecture", "Architecture", "Arquitectura", "Architektur", "Архитектура", "架构");
            // Architecture text is looked up by key, and each column carries the bit width in its
            // own wording.
            A("x64", "x64 (64-bit)", "x64 (64 bits)", "x64 (64 bits)", "x64 (64 Bit)", "x64 (64-бит)", "x64（64 位）");
            A("x86", "x86 (32-bit)", "x86 (32 bits)", "x86 (32 bits)", "x86 (32 Bit)", "x86 (32-бит)", "x86（32 位）");
            A("virt", "Virtualization", "Virtualisation", "Virtualización", "Virtualisierung", "Виртуализация", "虚拟化");
            A("virt_off", "Disabled in BIOS", "Désactivée dans le BIOS", "Desactivada en la BIOS", "Im BIOS deaktiviert", "Выключена в BIOS", "已在 BIOS 中禁用");
            A("load", "Current load", "Charge actuelle", "Carga actual", "Aktuelle Auslastung", "Загрузка сейчас", "当前负载");
            A("temp_acpi", "Temperature (ACPI)", "Température (ACPI)", "Temperatura (ACPI)", "Temperatur (ACPI)", "Температура (ACPI)", "温度（ACPI）");
            // Issue messages (iss_ keys) take the measured value as an argument; passing a number
            // marker keeps its separators localized.
            A("iss_hot", "High temperature: {0} °C", "Température élevée : {0} °C", "Temperatura alta: {0} °C", "Hohe Temperatur: {0} °C", "Высокая температура: {0} °C", "温度过高：{0} °C");

            // ---- GPU
            A("pcs", "{0} UNITS", "{0} UNITÉS", "{0} UDS.", "{0} STÜCK", "{0} ШТ.", "{0} 个");
            A("integrated", "INTEGRATED", "INTÉGRÉE", "INTEGRADA", "INTEGRIERT", "ВСТРОЕННАЯ", "集成");
            A("discrete", "DEDICATED", "DÉDIÉE", "DEDICADA", "DEDIZIERT", "ДИСКРЕТНАЯ", "独立");
            A("gpu_adapter", "Graphics adapter", "Adaptateur graphique", "Adaptador gráfico", "Grafikadapter", "Видеоадаптер", "显示适配器");
            A("vram", "Video memory", "Mémoire vidéo", "Memoria de vídeo", "Grafikspeicher", "Видеопамять", "显存");
            A("vram_ded", "Dedicated memory", "Mémoire dédiée", "Memoria dedicada", "Dedizierter Speicher", "Выделенная память", "专用显存");
            // Wraps another value given as {0}, so the argument can itself be a resolved size with
            // its unit.
            A("plus_shared", "{0} (+ shared RAM)", "{0} (+ RAM partagée)", "{0} (+ RAM compartida)", "{0} (+ geteilter RAM)", "{0} (+ общая из ОЗУ)", "{0}（+ 共享内存）");
            A("shared_ram", "Shared with RAM", "Partagée avec la RAM", "Compartida con la RAM", "Mit RAM geteilt", "Общая с ОЗУ", "与内存共享");
            A("display_mode", "Display mode", "Mode d'affichage", "Modo de pantalla", "Anzeigemodus", "Режим экрана", "显示模式");
            A("driver", "Driver", "Pilote", "Controlador", "Treiber", "Драйвер", "驱动程序");
            A("dev_status", "Device status", "État du périphérique", "Estado del dispositivo", "Gerätestatus", "Статус устройства", "设备状态");
            A("iss_gpu", "Graphics adapter reports status \"{0}\"", "L'adaptateur graphique signale l'état « {0} »", "El adaptador gráfico informa el estado \"{0}\"", "Grafikadapter meldet Status \"{0}\"", "Видеоадаптер сообщает статус «{0}»", "显卡报告状态“{0}”");
            A("no_gpu", "No graphics adapters found", "Aucun adaptateur graphique trouvé", "No se encontraron adaptadores gráficos", "Keine Grafikadapter gefunden", "Видеоадаптеры не найдены", "未找到显卡");

            // ---- RAM
            A("in_use", "In use now", "Utilisée", "En uso", "Belegt", "Занято сейчас", "当前占用");
            A("slots", "Slots", "Emplacements", "Ranuras", "Steckplätze", "Слоты", "插槽");
            // Positional placeholders let each language arrange words and counts freely; the
            // Russian and Chinese columns put their word before both numbers.
            A("slots_used", "{0} of {1} used", "{0} sur {1} occupés", "{0} de {1} ocupadas", "{0} von {1} belegt", "Занято {0} из {1}", "已用 {0} / {1}");
            A("modules", "Modules: {0}", "Barrettes : {0}", "Módulos: {0}", "Module: {0}", "Модулей: {0}", "模块：{0}");
            A("rated", "Rated speed", "Fréquence nominale", "Velocidad nominal", "Nenntakt", "Частота по паспорту", "额定频率");
            A("single_mod", "Only one module is installed — a second one enables dual-channel mode and boosts speed.", "Une seule barrette installée — une deuxième active le double canal et accélère le système.", "Solo hay un módulo: añadir otro activa el doble canal y mejora la velocidad.", "Nur ein Modul verbaut – ein zweites aktiviert Dual-Channel und bringt mehr Tempo.", "Работает один модуль — второй модуль даст двухканальный режим и прирост скорости.", "仅安装了一条内存——再加一条可开启双通道并提升速度。");
            A("slot_n", "Slot {0}", "Emplacement {0}", "Ranura {0}", "Steckplatz {0}", "Слот {0}", "插槽 {0}");
            A("iss_ram", "Memory is almost full ({0})", "Mémoire presque pleine ({0})", "Memoria casi llena ({0})", "Arbeitsspeicher fast voll ({0})", "Память почти заполнена ({0})", "内存即将用尽（{0}）");

            // ---- drives / SMART / partitions
            A("healthy", "HEALTHY", "SAIN", "CORRECTO", "GESUND", "ИСПРАВЕН", "健康");
            A("warning", "WARNING", "ALERTE", "ADVERTENCIA", "WARNUNG", "ВНИМАНИЕ", "警告");
            A("failing", "FAILING", "DÉFAILLANT", "FALLANDO", "DEFEKT", "НЕИСПРАВЕН", "故障");
            A("no_data", "NO DATA", "AUCUNE DONNÉE", "SIN DATOS", "KEINE DATEN", "НЕТ ДАННЫХ", "无数据");
            A("disk", "Drive", "Disque", "Disco", "Laufwerk", "Диск", "硬盘");
            A("type", "Type", "Type", "Tipo", "Typ", "Тип", "类型");
            A("interface", "Interface", "Interface", "Interfaz", "Schnittstelle", "Интерфейс", "接口");
            A("capacity", "Capacity", "Capacité", "Capacidad", "Kapazität", "Объём", "容量");
            // {0} is a value placed before or after the surrounding words, depending on the
            // language.
            A("in_windows", "{0} in Windows", "{0} dans Windows", "{0} en Windows", "{0} in Windows", "{0} в Windows", "Windows 中 {0}");
            A("spindle", "Spindle speed", "Vitesse de rotation", "Velocidad de giro", "Drehzahl", "Скорость вращения", "转速");
            A("virtual", "Virtual", "Virtuel", "Virtual", "Virtuell", "Виртуальный", "虚拟");
            A("ssd_life", "SSD life", "Durée de vie SSD", "Vida útil del SSD", "SSD-Lebensdauer", "Ресурс SSD", "SSD 寿命");
            A("left", "{0} left", "{0} restant", "{0} restante", "{0} übrig", "{0} осталось", "剩余 {0}");
            A("temperature", "Temperature", "Température", "Temperatura", "Temperatur", "Температура", "温度");
            // Two temperatures: the reading as {0} and the limit as {1}, in the same order in
            // every column.
            A("threshold", "{0} °C (limit {1} °C)", "{0} °C (seuil {1} °C)", "{0} °C (límite {1} °C)", "{0} °C (Grenze {1} °C)", "{0} °C (порог {1} °C)", "{0} °C（上限 {1} °C）");
            A("poh", "Power-on time", "Temps de fonctionnement", "Tiempo de uso", "Betriebsstunden", "Наработка", "通电时间");
            A("errors", "Uncorrectable errors", "Erreurs non corrigibles", "Errores no corregibles", "Nicht korrigierbare Fehler", "Неисправимые ошибки", "不可纠正错误");
            A("partitions", "Partitions", "Partitions", "Particiones", "Partitionen", "Разделы", "分区");
            // {0} is the free amount and {1} the total; the Russian and Chinese columns put their
            // words before {0}.
            A("free_of", "{0} free of {1}", "{0} libres sur {1}", "{0} libres de {1}", "{0} frei von {1}", "свободно {0} из {1}", "可用 {0} / 共 {1}");
            A("smart_fail", "SMART predicts that a drive will fail soon. Back up your data now!", "SMART prévoit une panne imminente d'un disque. Sauvegardez vos données dès maintenant !", "SMART predice un fallo inminente de un disco. ¡Haz una copia de seguridad ya!", "SMART sagt einen baldigen Laufwerksausfall voraus. Sichern Sie Ihre Daten sofort!", "SMART предсказывает скорый отказ одного из дисков. Срочно сделайте резервную копию!", "SMART 预测硬盘即将故障，请立即备份数据！");
            A("admin_disk", "Drive temperature, wear and power-on hours are available when run as administrator.", "La température, l'usure et les heures de fonctionnement des disques nécessitent les droits d'administrateur.", "La temperatura, el desgaste y las horas de uso requieren ejecutar como administrador.", "Temperatur, Verschleiß und Betriebsstunden der Laufwerke erfordern Administratorrechte.", "Температура, ресурс и наработка дисков доступны при запуске от имени администратора.", "硬盘温度、寿命和通电时间需要以管理员身份运行。");
            A("b_ok", "OK", "OK", "OK", "OK", "НОРМА", "正常");
            A("b_problem", "PROBLEM", "PROBLÈME", "PROBLEMA", "PROBLEM", "ПРОБЛЕМА", "问题");
            // Drive messages take the drive name as {0} without quotes, since each column adds its
            // own quotation marks.
            A("iss_disk_warn", "Drive \"{0}\": Windows reports problems", "Disque « {0} » : Windows signale des problèmes", "Disco \"{0}\": Windows informa de problemas", "Laufwerk \"{0}\": Windows meldet Probleme", "Диск «{0}»: Windows предупреждает о проблемах", "硬盘“{0}”：Windows 报告存在问题");
            A("iss_disk_bad", "Drive \"{0}\" is failing — back up your data", "Disque « {0} » défaillant — sauvegardez vos données", "El disco \"{0}\" está fallando: haz una copia de seguridad", "Laufwerk \"{0}\" ist defekt – Daten sichern!", "Диск «{0}» неисправен — сохраните данные", "硬盘“{0}”故障——请备份数据");
            // {0} is the drive name and {1} the remaining life, which can be a resolved
            // percentage.
            A("iss_ssd_dead", "SSD \"{0}\" is nearly worn out ({1} left)", "SSD « {0} » presque usé ({1} restant)", "El SSD \"{0}\" está casi agotado ({1} restante)", "SSD \"{0}\" fast verschlissen ({1} übrig)", "SSD «{0}» почти выработал ресурс ({1})", "SSD“{0}”寿命即将耗尽（剩余 {1}）");
            A("iss_ssd_low", "SSD \"{0}\": {1} of life left", "SSD « {0} » : {1} de durée de vie restante", "SSD \"{0}\": queda {1} de vida útil", "SSD \"{0}\": noch {1} Lebensdauer", "SSD «{0}»: осталось {1} ресурса", "SSD“{0}”：剩余寿命 {1}");
            A("iss_disk_hot", "Drive \"{0}\" is overheating: {1} °C", "Disque « {0} » en surchauffe : {1} °C", "El disco \"{0}\" se sobrecalienta: {1} °C", "Laufwerk \"{0}\" überhitzt: {1} °C", "Диск «{0}» перегревается: {1} °C", "硬盘“{0}”过热：{1} °C");
            A("iss_disk_err", "Drive \"{0}\": uncorrectable read/write errors ({1})", "Disque « {0} » : erreurs de lecture/écriture non corrigibles ({1})", "Disco \"{0}\": errores de lectura/escritura no corregibles ({1})", "Laufwerk \"{0}\": nicht korrigierbare Lese-/Schreibfehler ({1})", "Диск «{0}»: неисправимые ошибки чтения/записи ({1})", "硬盘“{0}”：不可纠正的读写错误（{1}）");
            // {1} is a status value shown as passed in, with no translation of its own.
            A("iss_disk_status", "Drive \"{0}\": status {1}", "Disque « {0} » : état {1}", "Disco \"{0}\": estado {1}", "Laufwerk \"{0}\": Status {1}", "Диск «{0}»: статус {1}", "硬盘“{0}”：状态 {1}");
            A("iss_smart", "SMART: drive failure predicted", "SMART : panne de disque prévue", "SMART: se prevé un fallo de disco", "SMART: Laufwerksausfall vorhergesagt", "SMART: прогноз отказа диска", "SMART：预测硬盘故障");
            A("iss_full", "Drive {0} is almost full", "Le lecteur {0} est presque plein", "La unidad {0} está casi llena", "Laufwerk {0} ist fast voll", "Диск {0} почти заполнен", "磁盘 {0} 空间即将用尽");

            // ---- battery
            A("bat_none", "Battery not detected", "Batterie non détectée", "Batería no detectada", "Kein Akku erkannt", "Батарея не обнаружена", "未检测到电池");
            A("b_none", "NONE", "AUCUNE", "NINGUNA", "KEINER", "НЕТ", "无");
            A("bat_none_note", "On a laptop the battery may be disconnected or not recognized by the system.", "Sur un portable, la batterie peut être déconnectée ou non reconnue.", "En un portátil, la batería puede estar desconectada o no ser reconocida.", "Beim Laptop ist der Akku evtl. getrennt oder wird nicht erkannt.", "Если это ноутбук — батарея может быть отключена или не определяется системой.", "如果是笔记本，电池可能已断开或未被系统识别。");
            A("bat_none_sum", "not detected", "non détectée", "no detectada", "nicht erkannt", "не обнаружена", "未检测到");
            A("bat_good", "GOOD", "BONNE", "BUENA", "GUT", "ХОРОШАЯ", "良好");
            A("bat_worn", "WORN", "USÉE", "DESGASTADA", "VERSCHLISSEN", "ИЗНОШЕНА", "已损耗");
            A("bat_replace", "REPLACE", "À REMPLACER", "CAMBIAR", "ERSETZEN", "ПОД ЗАМЕНУ", "需更换");
            A("battery", "Battery", "Batterie", "Batería", "Akku", "Аккумулятор", "电池");
            A("bat_health", "Battery health", "Santé de la batterie", "Salud de la batería", "Akkuzustand", "Здоровье батареи", "电池健康度");
            A("like_new", "{0} (like new)", "{0} (comme neuve)", "{0} (como nueva)", "{0} (wie neu)", "{0} (как новая)", "{0}（如新）");
            A("wear", "Wear", "Usure", "Desgaste", "Verschleiß", "Износ", "损耗");
            A("no_capacity", "Battery capacity is not reported. Try running the app as administrator.", "La capacité de la batterie n'est pas signalée. Lancez l'application en tant qu'administrateur.", "No se informa la capacidad de la batería. Ejecuta la aplicación como administrador.", "Akkukapazität wird nicht gemeldet. Starten Sie die App als Administrator.", "Ёмкость батареи не сообщается. Попробуйте запустить программу от имени администратора.", "未报告电池容量。请尝试以管理员身份运行。");
            A("cycles", "Charge cycles", "Cycles de charge", "Ciclos de carga", "Ladezyklen", "Циклы зарядки", "充电循环次数");
            A("cycles_na", "not reported by the controller", "non communiqué par le contrôleur", "el controlador no lo informa", "vom Controller nicht gemeldet", "не сообщает контроллер", "控制器未报告");
            A("design_cap", "Design capacity", "Capacité d'origine", "Capacidad de fábrica", "Nennkapazität", "Заводская ёмкость", "设计容量");
            A("full_cap", "Actual capacity", "Capacité réelle", "Capacidad real", "Tatsächliche Kapazität", "Реальная ёмкость", "实际满充容量");
            A("charge_now", "Charge now", "Charge actuelle", "Carga actual", "Ladestand", "Заряд сейчас", "当前电量");
            A("power", "Power source", "Alimentation", "Alimentación", "Stromversorgung", "Питание", "电源");
            A("ac_charging", "AC power, charging", "Secteur, en charge", "Red eléctrica, cargando", "Netzteil, lädt", "От сети, заряжается", "交流电，正在充电");
            A("ac", "AC power", "Secteur", "Red eléctrica", "Netzteil", "От сети", "交流电");
            A("on_battery", "On battery", "Sur batterie", "Con batería", "Akkubetrieb", "От батареи", "电池供电");
            A("drain", "Power draw", "Consommation", "Consumo", "Verbrauch", "Расход", "耗电功率");
            A("charge_rate", "Charging power", "Puissance de charge", "Potencia de carga", "Ladeleistung", "Мощность зарядки", "充电功率");
            A("time_left", "Time remaining", "Autonomie restante", "Tiempo restante", "Restlaufzeit", "Осталось работы", "剩余续航");
            A("voltage", "Voltage", "Tension", "Voltaje", "Spannung", "Напряжение", "电压");
            A("chemistry", "Chemistry", "Technologie", "Química", "Zellchemie", "Химия", "电池类型");
            A("chem_liion", "Lithium-ion", "Lithium-ion", "Ion de litio", "Lithium-Ionen", "Литий-ионная", "锂离子");
            A("chem_lipo", "Lithium polymer", "Lithium-polymère", "Polímero de litio", "Lithium-Polymer", "Литий-полимерная", "锂聚合物");
            A("chem_nimh", "Nickel-metal hydride", "Nickel-métal hydrure", "Níquel-metalhidruro", "Nickel-Metallhydrid", "Никель-металлгидридная", "镍氢");
            A("chem_pb", "Lead-acid", "Plomb-acide", "Plomo-ácido", "Blei-Säure", "Свинцово-кислотная", "铅酸");
            // These three battery messages form descending levels of severity, each with the
            // remaining capacity or wear as {0}.
            A("iss_bat_bad", "Battery heavily worn: {0} of capacity left", "Batterie très usée : il reste {0} de capacité", "Batería muy desgastada: queda {0} de capacidad", "Akku stark verschlissen: {0} Restkapazität", "Батарея сильно изношена: осталось {0} ёмкости", "电池严重损耗：剩余容量 {0}");
            A("iss_bat_worn", "Battery worn: {0} of capacity left", "Batterie usée : il reste {0} de capacité", "Batería desgastada: queda {0} de capacidad", "Akku verschlissen: {0} Restkapazität", "Батарея изношена: осталось {0} ёмкости", "电池已损耗：剩余容量 {0}");
            A("iss_bat_some", "Noticeable battery wear: {0}", "Usure notable de la batterie : {0}", "Desgaste notable de la batería: {0}", "Merklicher Akkuverschleiß: {0}", "Заметный износ батареи: {0}", "电池有明显损耗：{0}");
            A("sum_bat", "health {0}", "santé {0}", "salud {0}", "Zustand {0}", "здоровье {0}", "健康度 {0}");
            // Two arguments: health as {0} and the cycle count as {1}; sum_bat covers the same
            // text without cycles.
            A("sum_bat_cyc", "health {0} · {1} cycles", "santé {0} · {1} cycles", "salud {0} · {1} ciclos", "Zustand {0} · {1} Zyklen", "здоровье {0} · {1} цикл.", "健康度 {0} · {1} 次循环");
            A("bat_no_cap", "no capacity data", "pas de données de capacité", "sin datos de capacidad", "keine Kapazitätsdaten", "нет данных о ёмкости", "无容量数据");

            // ---- OS / BIOS
            A("device", "Device", "Appareil", "Dispositivo", "Gerät", "Устройство", "设备");
            A("board", "Board", "Carte", "Placa", "Platine", "Плата", "主板");
            A("bios_vendor", "BIOS vendor", "Éditeur du BIOS", "Fabricante de la BIOS", "BIOS-Hersteller", "Производитель BIOS", "BIOS 厂商");
            A("build", "Build", "Build", "Compilación", "Build", "Сборка", "内部版本");
            A("installed", "Installed", "Installé le", "Instalado", "Installiert", "Установлена", "安装日期");
            A("uptime", "Uptime", "Allumé depuis", "Tiempo encendido", "Laufzeit seit Start", "Работает без перезагрузки", "运行时长");
            A("pc_name", "Computer name", "Nom de l'ordinateur", "Nombre del equipo", "Computername", "Имя компьютера", "计算机名");
            A("user", "User", "Utilisateur", "Usuario", "Benutzer", "Пользователь", "用户");

            // ---- screens
            A("monitor_n", "Display {0}", "Écran {0}", "Monitor {0}", "Bildschirm {0}", "Монитор {0}", "显示器 {0}");
            A("builtin", "{0} (built-in)", "{0} (intégré)", "{0} (integrado)", "{0} (integriert)", "{0} (встроенный)", "{0}（内置）");
            A("primary_b", "PRIMARY", "PRINCIPAL", "PRINCIPAL", "HAUPT", "ОСНОВНОЙ", "主显示器");
            A("resolution", "Resolution", "Résolution", "Resolución", "Auflösung", "Разрешение", "分辨率");
            A("refresh", "Refresh rate", "Fréquence", "Frecuencia", "Bildwiederholrate", "Частота обновления", "刷新率");
            A("diagonal", "Diagonal", "Diagonale", "Diagonal", "Diagonale", "Диагональ", "尺寸");
            // The number passed as {0} is placed before the unit word in every column.
            A("inch", "{0}-inch", "{0} pouces", "{0} pulgadas", "{0} Zoll", "{0} дюйм.", "{0} 英寸");
            A("year", "Year made", "Année", "Año", "Baujahr", "Год выпуска", "生产年份");
            A("role", "Role", "Rôle", "Función", "Rolle", "Роль", "角色");
            A("primary", "Primary", "Principal", "Principal", "Hauptbildschirm", "Основной", "主显示器");

            // ---- network
            A("connected", "CONNECTED", "CONNECTÉ", "CONECTADO", "VERBUNDEN", "ПОДКЛЮЧЕНО", "已连接");
            A("disconnected", "OFFLINE", "DÉCONNECTÉ", "DESCONECTADO", "GETRENNT", "НЕТ СВЯЗИ", "未连接");
            A("link_speed", "Link speed", "Débit du lien", "Velocidad de enlace", "Verbindungstempo", "Скорость канала", "连接速度");
            A("ip", "IP address", "Adresse IP", "Dirección IP", "IP-Adresse", "IP-адрес", "IP 地址");

            // ---- copy-for-listing
            A("btn_copy", "COPY ALL", "TOUT COPIER", "COPIAR TODO", "ALLES KOPIEREN", "КОПИРОВАТЬ ВСЁ", "复制全部");
            A("toast_copy", "Copied — paste it into your listing (Ctrl+V)", "Copié — collez-le dans votre annonce (Ctrl+V)", "Copiado: pégalo en tu anuncio (Ctrl+V)", "Kopiert – in die Anzeige einfügen (Strg+V)", "Всё скопировано — вставьте в объявление (Ctrl+V)", "已复制——粘贴到您的商品描述中（Ctrl+V）");
            A("li_cpu", "Processor", "Processeur", "Procesador", "Prozessor", "Процессор", "处理器");
            A("li_gpu", "Graphics card", "Carte graphique", "Tarjeta gráfica", "Grafikkarte", "Видеокарта", "显卡");
            A("li_igpu", "Integrated graphics", "Graphique intégré", "Gráficos integrados", "Integrierte Grafik", "Встроенная графика", "集成显卡");
            A("li_ram", "RAM", "Mémoire vive", "Memoria RAM", "Arbeitsspeicher", "Оперативная память", "内存");
            A("li_disk", "Storage", "Stockage", "Almacenamiento", "Speicher", "Накопитель", "硬盘");
            A("li_screen", "Display", "Écran", "Pantalla", "Display", "Экран", "屏幕");
            A("li_bat", "Battery", "Batterie", "Batería", "Akku", "Батарея", "电池");
            A("li_wifi", "Wi-Fi", "Wi-Fi", "Wi-Fi", "WLAN", "Wi-Fi", "Wi-Fi");
            A("li_os", "OS", "Système", "Sistema operativo", "Betriebssystem", "Система", "操作系统");
            // Cores as {0} and threads as {1}, in the same order as the cores_threads label.
            A("li_cores", "{0} cores / {1} threads", "{0} cœurs / {1} threads", "{0} núcleos / {1} hilos", "{0} Kerne / {1} Threads", "{0} ядер / {1} потоков", "{0} 核 / {1} 线程");
            A("li_ok", "healthy", "en bon état", "en buen estado", "fehlerfrei", "исправен", "健康");
            A("li_warn", "has warnings", "avec alertes", "con advertencias", "mit Warnungen", "есть предупреждения", "有警告");
            A("li_bad", "failing", "défaillant", "con fallos", "defekt", "неисправен", "故障");
            A("li_life", "{0} life left", "{0} de durée de vie", "{0} de vida útil", "{0} Lebensdauer", "ресурс {0}", "剩余寿命 {0}");
            A("li_bat_v", "health {0}", "santé {0}", "salud {0}", "Zustand {0}", "здоровье {0}", "健康度 {0}");
            A("li_cycles", "{0} charge cycles", "{0} cycles de charge", "{0} ciclos de carga", "{0} Ladezyklen", "{0} циклов зарядки", "{0} 次充电循环");
            // Three arguments; {1} sits directly before a literal /100 in every column, so it
            // should be the bare score.
            A("li_footer", "Checked with Atlas Nebula · {0} · health score {1}/100 ({2})", "Vérifié avec Atlas Nebula · {0} · état {1}/100 ({2})", "Comprobado con Atlas Nebula · {0} · estado {1}/100 ({2})", "Geprüft mit Atlas Nebula · {0} · Zustand {1}/100 ({2})", "Проверено программой Atlas Nebula · {0} · состояние {1}/100 ({2})", "使用 Atlas Nebula 检测 · {0} · 状态评分 {1}/100（{2}）");

            // ---- benchmarks
            A("sec_bench", "BENCHMARKS", "BENCHMARKS", "BENCHMARKS", "BENCHMARKS", "БЕНЧМАРКИ", "性能测试");
            A("b_all", "RUN ALL", "TOUT LANCER", "EJECUTAR TODO", "ALLE STARTEN", "ВСЕ ТЕСТЫ", "全部运行");
            A("bn_cpu1", "Processor · 1 thread", "Processeur · 1 thread", "Procesador · 1 hilo", "Prozessor · 1 Thread", "Процессор · 1 поток", "处理器 · 单线程");
            A("bn_cpun", "Processor · all threads", "Processeur · tous les threads", "Procesador · todos los hilos", "Prozessor · alle Threads", "Процессор · все потоки", "处理器 · 多线程");
            A("bn_ram", "Memory speed", "Vitesse mémoire", "Velocidad de memoria", "Speichertempo", "Скорость памяти", "内存速度");
            A("bn_disk", "Drive {0} · write / read", "Disque {0} · écriture / lecture", "Disco {0} · escritura / lectura", "Laufwerk {0} · Schreiben / Lesen", "Диск {0} · запись / чтение", "磁盘 {0} · 写入 / 读取");
            A("bn_gpu", "Graphics card · 3D", "Carte graphique · 3D", "Tarjeta gráfica · 3D", "Grafikkarte · 3D", "Видеокарта · 3D", "显卡 · 3D");
            A("st_cpu_b", "CPU STRESS", "STRESS CPU", "ESTRÉS CPU", "CPU-STRESS", "СТРЕСС CPU", "CPU 压力");
            A("st_gpu_b", "GPU STRESS", "STRESS GPU", "ESTRÉS GPU", "GPU-STRESS", "СТРЕСС GPU", "GPU 压力");
            // Label of a stop button that carries one value as {0}.
            A("st_stop", "STOP · {0}", "ARRÊT · {0}", "PARAR · {0}", "STOPP · {0}", "СТОП · {0}", "停止 · {0}");
            A("b_note", "CPU points: higher is better — compare computers in Atlas Nebula.", "Points CPU : plus c'est haut, mieux c'est — comparez vos PC dans Atlas Nebula.", "Puntos de CPU: cuanto más, mejor; compara equipos en Atlas Nebula.", "CPU-Punkte: mehr ist besser – vergleichen Sie PCs in Atlas Nebula.", "Баллы CPU: больше — лучше. Сравнивайте компьютеры в Atlas Nebula.", "CPU 分数越高越好——可在 Atlas Nebula 中对比不同电脑。");
            A("b_stress_note", "Stress tests run at full load until you press stop.", "Les tests de stress tournent à pleine charge jusqu'à l'arrêt.", "Las pruebas de estrés funcionan a plena carga hasta que pulses parar.", "Stresstests laufen unter Volllast, bis Sie Stopp drücken.", "Стресс-тесты грузят систему на максимум, пока не нажмёте «Стоп».", "压力测试会满载运行，直到您按下停止。");
            A("b_live", "Load {0}", "Charge {0}", "Carga {0}", "Last {0}", "Загрузка {0}", "负载 {0}");
            A("b_gpu_live", "GPU stress · {0} FPS", "Stress GPU · {0} FPS", "Estrés GPU · {0} FPS", "GPU-Stress · {0} FPS", "Стресс GPU · {0} FPS", "GPU 压力 · {0} FPS");
            A("gb_s", "GB/s", "Go/s", "GB/s", "GB/s", "ГБ/с", "GB/s");
            // {0} is the write speed and {1} the read speed, matching the write / read order in
            // bn_disk, with a per-language unit after them.
            A("disk_wr", "{0} / {1} MB/s", "{0} / {1} Mo/s", "{0} / {1} MB/s", "{0} / {1} MB/s", "{0} / {1} МБ/с", "{0} / {1} MB/s");
            A("b_unsupported", "not supported", "non pris en charge", "no compatible", "nicht unterstützt", "не поддерживается", "不支持");
            A("b_error", "error", "erreur", "error", "Fehler", "ошибка", "错误");
            A("b_cancelled", "cancelled", "annulé", "cancelado", "abgebrochen", "отменено", "已取消");
            A("b_nospace", "not enough space", "espace insuffisant", "espacio insuficiente", "zu wenig Platz", "мало места", "空间不足");
            // {0} is the frame rate; the Escape key name is localized inside the text itself.
            A("gpu_title", "Atlas Nebula — 3D test · {0} FPS · Esc to exit", "Atlas Nebula — test 3D · {0} FPS · Échap pour quitter", "Atlas Nebula — prueba 3D · {0} FPS · Esc para salir", "Atlas Nebula — 3D-Test · {0} FPS · Esc zum Beenden", "Атлас Небула — 3D-тест · {0} FPS · Esc — выход", "Atlas Nebula — 3D 测试 · {0} FPS · Esc 退出");
            // Frame rate as {0} plus a second value as {1}; both must be supplied or T returns the
            // pattern unfilled.
            A("gpu_stress_title", "Atlas Nebula — GPU stress · {0} FPS · {1} · Esc to stop", "Atlas Nebula — stress GPU · {0} FPS · {1} · Échap pour arrêter", "Atlas Nebula — estrés GPU · {0} FPS · {1} · Esc para parar", "Atlas Nebula — GPU-Stress · {0} FPS · {1} · Esc zum Stoppen", "Атлас Небула — стресс GPU · {0} FPS · {1} · Esc — стоп", "Atlas Nebula — GPU 压力 · {0} FPS · {1} · Esc 停止");
            A("li_bcpu", "CPU benchmark", "Benchmark CPU", "Benchmark CPU", "CPU-Benchmark", "Бенчмарк процессора", "CPU 跑分");
            A("li_bcpu_v", "{0} (1 thread) / {1} (all threads)", "{0} (1 thread) / {1} (tous)", "{0} (1 hilo) / {1} (todos)", "{0} (1 Thread) / {1} (alle)", "{0} (1 поток) / {1} (все потоки)", "{0}（单线程）/ {1}（多线程）");
            A("li_bram", "Memory speed", "Vitesse mémoire", "Velocidad de memoria", "Speichertempo", "Скорость памяти", "内存速度");
            A("li_bdisk", "Drive speed (write / read)", "Vitesse disque (écriture / lecture)", "Velocidad de disco (escritura / lectura)", "Laufwerkstempo (Schreiben / Lesen)", "Скорость диска (запись / чтение)", "磁盘速度（写入 / 读取）");
            A("li_bgpu", "3D test (720p)", "Test 3D (720p)", "Prueba 3D (720p)", "3D-Test (720p)", "3D-тест (720p)", "3D 测试（720p）");
            A("bn_mem", "Memory · error check", "Mémoire · recherche d'erreurs", "Memoria · búsqueda de errores", "Speicher · Fehlertest", "Память · поиск ошибок", "内存 · 错误检测");
            A("mt_ok", "no errors · {0}", "aucune erreur · {0}", "sin errores · {0}", "keine Fehler · {0}", "ошибок нет · {0}", "无错误 · {0}");
            A("mt_err", "ERRORS: {0}", "ERREURS : {0}", "ERRORES: {0}", "FEHLER: {0}", "ОШИБКИ: {0}", "错误：{0}");
            A("li_bmem", "Memory error check", "Test d'erreurs mémoire", "Prueba de errores de memoria", "Speicher-Fehlertest", "Проверка памяти на ошибки", "内存错误检测");

            // ---- report
            A("rep_title", "ATLAS NEBULA — hardware report", "ATLAS NEBULA — rapport matériel", "ATLAS NEBULA — informe de hardware", "ATLAS NEBULA — Hardwarebericht", "АТЛАС НЕБУЛА — отчёт о железе", "ATLAS NEBULA — 硬件报告");
            A("rep_computer", "Computer", "Ordinateur", "Equipo", "Computer", "Компьютер", "计算机");
            A("rep_mode", "Mode", "Mode", "Modo", "Modus", "Режим", "模式");
            A("rep_date", "Date", "Date", "Fecha", "Datum", "Дата", "日期");
            A("rep_health", "Health", "État", "Estado", "Zustand", "Состояние", "状态");
            A("rep_made", "Created with Atlas Nebula.", "Créé avec Atlas Nebula.", "Creado con Atlas Nebula.", "Erstellt mit Atlas Nebula.", "Создано программой «Атлас Небула».", "由 Atlas Nebula 生成。");
            // Reached only after every entry is registered; the static constructor stores this
            // value in _init.
            return true;
        }
    }
}
