/*
 * Collect runs a fixed sequence of steps and announces each one to progress with a status key and
 * a percentage. Each step adds its own Section to one shared Report, so the cards appear in the
 * order of the calls, and most steps also add a Summary, Facts and Issues. The graphics adapter
 * list is queried once and handed to both the graphics and the display steps, and the battery
 * step's answer is passed on to the OS step. Every WMI read goes through helpers that turn a
 * missing namespace, property or unexpected type into an empty list or a null, which the steps
 * answer with no-data badges or by leaving rows out. The threshold rules are kept apart as
 * internal methods that return an Issue with a Level and a Penalty.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Principal;
using System.Windows.Forms;

namespace AtlasNebula
{
    /// <summary>
    /// Scans the machine step by step and builds the Report. Every text is stored as a Loc marker
    /// (Loc.K, Loc.N, Loc.Dt), so the page can switch language without a new scan. The data come
    /// from WMI, as on Windows, and from what .NET itself gives (machine and user name, screens,
    /// network adapters, the administrator check). A class or value that is absent gives the
    /// step's no-data texts; no step throws.
    /// </summary>
    internal static class Collector
    {
        /// <summary>
        /// Invariant culture for numeric conversion, and for writing a disk Index as text to match
        /// DeviceId, so the results do not depend on the user's regional settings.
        /// </summary>
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        /// <summary>
        /// The three namespaces read: the standard CIM classes, the driver-level classes (ACPI
        /// temperature, battery, monitor and failure prediction), and the Storage namespace for
        /// physical disks and their reliability counters.
        /// </summary>
        const string Cimv2 = @"root\cimv2", Wmi = @"root\WMI", Storage = @"root\Microsoft\Windows\Storage";

        /// <summary>
        /// progress gets a status key and a percentage, from 2 up to 100. It is called inline, so
        /// it runs on the caller's thread between the queries.
        /// </summary>
        public static Report Collect(Action<string, int> progress)
        {
            var r = new Report();
            // Checked once: it adds the notice below, and Disks uses it to explain missing
            // reliability counters.
            bool admin = IsAdmin();
            progress("st_system", 2);
            // Only the first instance of each class is used; either may be null when WMI gives
            // nothing.
            var cs = Query(Cimv2, "SELECT Manufacturer, Model, PCSystemType FROM Win32_ComputerSystem").FirstOrDefault();
            var enc = Query(Cimv2, "SELECT ChassisTypes FROM Win32_SystemEnclosure").FirstOrDefault();
            if (cs != null)
            {
                string man = Str(cs, "Manufacturer"), model = Str(cs, "Model");
                // A model that already starts with the maker's name is not given it twice.
                r.DeviceTitle = model != null && man != null && model.StartsWith(man, StringComparison.OrdinalIgnoreCase) ? model
                              : string.Join(" ", new[] { man, model }.Where(x => x != null));
                // When both maker and model are missing, the join is empty and DeviceTitle stays
                // null, so Os leaves out the device row.
                if (r.DeviceTitle.Length == 0) r.DeviceTitle = null;
                // A PCSystemType of 2 marks a laptop. Later code only ever sets IsLaptop to true:
                // the chassis check here, or any battery found in Battery.
                r.IsLaptop = Num(cs, "PCSystemType") == 2;
            }
            // ChassisTypes must arrive as a UInt16 array; any other type makes the cast null and
            // IsPortable false.
            if (enc != null && IsPortable(V(enc, "ChassisTypes") as ushort[])) r.IsLaptop = true;
            if (!admin) r.Issues.Add(new Issue { Text = Loc.K("admin_issue"), Level = Level.Info });

            progress("st_cpu", 10);
            Cpu(r);
            progress("st_gpu", 20);
            // Queried here once because Displays later reads CurrentRefreshRate from the same
            // list.
            var gpus = Query(Cimv2, "SELECT Name, AdapterRAM, VideoModeDescription, CurrentRefreshRate, DriverVersion, DriverDate, Status FROM Win32_VideoController");
            Gpu(r, gpus);
            progress("st_ram", 30);
            Ram(r);
            progress("st_disk", 40);
            Disks(r, admin);
            progress("st_bat", 55);
            // The result goes to Os, which shows whether a battery is present.
            bool battery = Battery(r);
            progress("st_board", 65);
            Board(r);
            progress("st_os", 72);
            Os(r, battery);
            progress("st_mon", 80);
            Displays(r, gpus);
            progress("st_net", 90);
            Network(r);
            progress("st_done", 100);
            return r;
        }

        // ---- reading WMI ------------------------------------------------------------------

        /// <summary>
        /// The instances a query gives, or none where the namespace, the class or WMI itself is
        /// missing.
        /// </summary>
        static List<ManagementBaseObject> Query(string scope, string wql)
        {
            // Any exception, such as an unknown namespace, an invalid class or WMI not answering,
            // yields an empty list. Callers therefore only check Count or use FirstOrDefault.
            try
            {
                using (var s = new ManagementObjectSearcher(scope, wql))
                using (var c = s.Get())
                {
                    var list = new List<ManagementBaseObject>();
                    // The results go into a List so the steps can count them and index them by
                    // position.
                    foreach (ManagementBaseObject o in c) list.Add(o);
                    return list;
                }
            }
            catch { return new List<ManagementBaseObject>(); }
        }

        static object V(ManagementBaseObject o, string p)
        {
            // Reading a property the instance does not carry throws; that is treated like an
            // absent value.
            try { return o[p]; }
            catch { return null; }
        }

        static string Str(ManagementBaseObject o, string p)
        {
            string s = V(o, p) as string;
            // Values that are not strings are null here. A string of only spaces trims to empty
            // and also becomes null, so callers can chain ?? fallbacks.
            s = s == null ? null : s.Trim();
            return string.IsNullOrEmpty(s) ? null : s;
        }

        // any numeric WMI type (UInt16, UInt32, UInt64, …) as a double; null when empty
        static double? Num(ManagementBaseObject o, string p)
        {
            object v = V(o, p);
            // Strings, arrays and booleans are refused rather than converted, so a text such as
            // "5" or a flag never counts as a number.
            if (v == null || v is string || v is Array || v is bool) return null;
            try { return Convert.ToDouble(v, Inv); }
            catch { return null; }
        }

        static bool? Bool(ManagementBaseObject o, string p)
        {
            object v = V(o, p);
            // Only a real boolean counts; any other type or an absent value gives null.
            return v is bool ? (bool?)(bool)v : null;
        }

        // a CIM datetime string as a local DateTime
        static DateTime? Date(ManagementBaseObject o, string p)
        {
            string s = Str(o, p);
            if (s == null) return null;
            // CIM datetimes have the form yyyymmddHHMMSS.mmmmmm with a UTC offset in minutes; a
            // string the converter rejects gives null.
            try { return ManagementDateTimeConverter.ToDateTime(s); }
            catch { return null; }
        }

        static bool IsAdmin()
        {
            // Any failure to read the current identity counts as not administrator.
            try { return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator); }
            catch { return false; }
        }

        // ---- building texts ---------------------------------------------------------------

        static Row KV(string labelKey, string value, Level lv = Level.None)
        {
            // The label is a key made into a marker here; the value must already be finished text
            // or a marker.
            return new Row { Kind = RowKind.KV, Label = Loc.K(labelKey), Value = value, Level = lv };
        }

        static Row Bar(string label, string value, double pct, Level lv)
        {
            // The percentage is clamped to 0 to 100, so a computed 103 draws a full bar and a
            // negative value an empty one.
            return new Row { Kind = RowKind.Bar, Label = label, Value = value, Percent = Math.Max(0, Math.Min(100, pct)), Level = lv };
        }

        static Row Head(string label, string badge = null, Level lv = Level.Info)
        {
            // Headers default to Info, so a badge shows in the neutral colour unless a step
            // chooses another level.
            return new Row { Kind = RowKind.Header, Label = label, Badge = badge, Level = lv };
        }

        static Row Note(string key, Level lv = Level.None)
        {
            return new Row { Kind = RowKind.Note, Label = Loc.K(key), Level = lv };
        }

        // a byte count in binary units, as Windows shows sizes
        static string Size(double bytes)
        {
            const double K = 1024;
            // Example: 500e9 bytes is at least 1024³ and also at least 100 × 1024³, so it takes
            // "#,0": 500e9 / 1073741824 = 465.7, shown as 466 GB.
            if (bytes >= K * K * K * K) return Loc.N(bytes / (K * K * K * K), "0.#") + " " + Loc.K("TB");
            if (bytes >= K * K * K) return Loc.N(bytes / (K * K * K), bytes >= 100 * K * K * K ? "#,0" : "0.#") + " " + Loc.K("GB");
            // Between 1 MB and 1 GB the value is rounded to a whole number, so 1310720 bytes (1.25
            // MB) shows as 1 MB.
            if (bytes >= K * K) return Loc.N(bytes / (K * K), "#,0") + " " + Loc.K("MB");
            return Loc.N(bytes / K, "#,0") + " " + Loc.K("KB");
        }

        // a share (0 to 1) as a whole percentage, written as the page writes its own
        static string Pct(double share) { return Loc.N(share * 100, "0") + "%"; }

        /// <summary>
        /// Temperatures are rounded to whole degrees.
        /// </summary>
        static string Deg(double c) { return Loc.N(c, "0") + " °C"; }

        static string Span(TimeSpan t)
        {
            // Example: 1 day, 3 hours and 5 minutes gives span_d(1, 3, 5). Hours and Minutes are
            // the remainders, not totals.
            if (t.TotalDays >= 1) return Loc.K("span_d", (int)t.TotalDays, t.Hours, t.Minutes);
            if (t.TotalHours >= 1) return Loc.K("span_h", t.Hours, t.Minutes);
            // A negative span, such as a boot time after the report time, falls through to here
            // and shows 0 minutes.
            return Loc.K("span_m", Math.Max(0, t.Minutes));
        }

        // power-on hours, with days under two years and years above
        static string Hours(double h)
        {
            // 8766 is the number of hours in a year of 365.25 days. Example: 20000 h is at least
            // 17532, so it takes the years form: 20000 / 8766 = 2.3.
            if (h < 48) return Loc.K("hours", Loc.N(h));
            if (h < 2 * 8766) return Loc.K("hours_days", Loc.N(h), Loc.N(h / 24));
            return Loc.K("hours_years", Loc.N(h), Loc.N(h / 8766, "0.0"));
        }

        static Section Card(Report r, string icon, string title, bool laptopOnly = false)
        {
            // The section is appended at once, before the step fills it, so a step that returns
            // early still leaves its card.
            var s = new Section { Icon = icon, Title = Loc.K(title), LaptopOnly = laptopOnly };
            r.Sections.Add(s);
            return s;
        }

        // ---- the rules the issues rest on -------------------------------------------------

        /// <summary>
        /// SMBIOS chassis types of portable machines: portable, laptop, notebook, sub-notebook,
        /// tablet, convertible and detachable.
        /// </summary>
        internal static bool IsPortable(ushort[] chassis)
        {
            return chassis != null && chassis.Any(c => c == 8 || c == 9 || c == 10 || c == 14 || c == 30 || c == 31 || c == 32);
        }

        /// <summary>
        /// Battery health (full charge over design capacity) in bands: 85% and up is good; from 70%
        /// the wear is noticeable; from 50% the battery is worn; below that it wants replacing.
        /// </summary>
        internal static Issue BatteryIssue(double health)
        {
            // Example: 0.78 is Info, and its text shows the wear (22%); 0.62 is Warn and 0.40 is
            // Bad, and both of these texts show the health itself.
            if (health >= 0.85) return null;
            if (health >= 0.70) return new Issue { Text = Loc.K("iss_bat_some", Pct(1 - health)), Level = Level.Info, Penalty = 3, LaptopOnly = true };
            if (health >= 0.50) return new Issue { Text = Loc.K("iss_bat_worn", Pct(health)), Level = Level.Warn, Penalty = 10, LaptopOnly = true };
            return new Issue { Text = Loc.K("iss_bat_bad", Pct(health)), Level = Level.Bad, Penalty = 25, LaptopOnly = true };
        }

        /// <summary>
        /// SSD life left (100 less the wear counter): 10% or less is nearly worn out, 30% or less
        /// is low.
        /// </summary>
        internal static Issue SsdIssue(string name, double left)
        {
            // left is in percent (0 to 100), hence the division by 100 for Pct. Example: 25 is
            // above 10 and at most 30, so it is Warn with penalty 10.
            if (left <= 10) return new Issue { Text = Loc.K("iss_ssd_dead", name, Pct(left / 100)), Level = Level.Bad, Penalty = 30 };
            if (left <= 30) return new Issue { Text = Loc.K("iss_ssd_low", name, Pct(left / 100)), Level = Level.Warn, Penalty = 10 };
            return null;
        }

        /// <summary>
        /// A drive is too hot at its own reported limit, or without one at 70 °C for an SSD and
        /// 55 °C for a hard disk.
        /// </summary>
        internal static bool DiskHot(double temp, double limit, bool ssd)
        {
            // A limit of 0 or less counts as none. Example: an SSD at 72 °C without a limit is
            // hot; a hard disk at 50 °C with a reported limit of 60 is not.
            return temp >= (limit > 0 ? limit : ssd ? 70 : 55);
        }

        // a partition 90% full or more is almost full
        internal static bool PartitionFull(double size, double free) { return size > 0 && (size - free) / size >= 0.9; }

        // ---- the steps --------------------------------------------------------------------

        static void Cpu(Report r)
        {
            // The card comes first, so even without processor data there is a CPU card with a
            // no-data badge.
            var s = Card(r, "cpu", "sec_cpu");
            var cpus = Query(Cimv2, "SELECT Name, NumberOfCores, NumberOfLogicalProcessors, MaxClockSpeed, L2CacheSize, L3CacheSize, SocketDesignation, Architecture, AddressWidth, VirtualizationFirmwareEnabled, LoadPercentage FROM Win32_Processor");
            var summary = new Summary { Icon = "cpu", Label = Loc.K("sec_cpu") };
            // The summary is added before the check; when no processor is found its Value stays
            // unset.
            r.Summaries.Add(summary);
            if (cpus.Count == 0)
            {
                s.Badge = Loc.K("no_data");
                s.Rows.Add(Head(Loc.K("cpu_unknown")));
                return;
            }
            // The first processor gives the name, clock, cache and the other per-chip rows; cores
            // and threads are summed over all sockets.
            var c = cpus[0];
            string name = Str(c, "Name") ?? Loc.K("cpu_unknown");
            summary.Value = name;
            if (cpus.Count > 1)
            {
                s.Badge = Loc.K("sockets", cpus.Count);
                s.BadgeLevel = Level.Info;
            }
            s.Rows.Add(Head(name));
            // Example: two sockets of 8 cores and 16 threads each give "16 / 32" and a Fact with
            // the same counts.
            double cores = cpus.Sum(x => Num(x, "NumberOfCores") ?? 0), threads = cpus.Sum(x => Num(x, "NumberOfLogicalProcessors") ?? 0);
            if (cores > 0)
            {
                s.Rows.Add(KV("cores_threads", Loc.N(cores) + " / " + Loc.N(threads)));
                r.Facts.Add(new Fact { Key = "li_cpu", Value = name + " (" + Loc.K("li_cores", Loc.N(cores), Loc.N(threads)) + ")" });
            }
            else r.Facts.Add(new Fact { Key = "li_cpu", Value = name });
            double? mhz = Num(c, "MaxClockSpeed");
            // Lifted comparisons are false for null, so an absent clock adds no row. Example: 3600
            // MHz gives "3.60 GHz".
            if (mhz > 0) s.Rows.Add(KV("base_clock", Loc.N(mhz.Value / 1000, "0.00") + " " + Loc.K("GHz")));
            double? l2 = Num(c, "L2CacheSize"), l3 = Num(c, "L3CacheSize");
            var cache = new List<string>();
            // WMI gives cache sizes in KB, so they are scaled to bytes before Size.
            if (l2 > 0) cache.Add("L2 " + Size(l2.Value * 1024));
            if (l3 > 0) cache.Add("L3 " + Size(l3.Value * 1024));
            if (cache.Count > 0) s.Rows.Add(KV("cache", string.Join(" · ", cache)));
            string socket = Str(c, "SocketDesignation");
            if (socket != null) s.Rows.Add(KV("socket", socket));
            double? arch = Num(c, "Architecture"), width = Num(c, "AddressWidth");
            // Architecture 9 or a 64-bit address width gives x64, checked first; Architecture 0 or
            // a 32-bit width gives x86. Any other combination adds no row.
            if (arch == 9 || width == 64) s.Rows.Add(KV("arch", Loc.K("x64")));
            else if (arch == 0 || width == 32) s.Rows.Add(KV("arch", Loc.K("x86")));
            bool? virt = Bool(c, "VirtualizationFirmwareEnabled");
            // Firmware virtualization switched off is a Warn row only, not an Issue.
            if (virt != null) s.Rows.Add(KV("virt", Loc.K(virt.Value ? "enabled" : "virt_off"), virt.Value ? Level.Good : Level.Warn));
            else
            {
                // Where the processor does not say, a running hypervisor tells whether it is on.
                var cs = Query(Cimv2, "SELECT HypervisorPresent FROM Win32_ComputerSystem").FirstOrDefault();
                // The fallback row has no level, since it shows the hypervisor state rather than
                // the firmware switch.
                bool? hv = cs == null ? null : Bool(cs, "HypervisorPresent");
                if (hv != null) s.Rows.Add(KV("virt", Loc.K(hv.Value ? "on" : "off")));
            }
            double? load = Num(c, "LoadPercentage");
            // LoadPercentage is already 0 to 100: it is divided by 100 for the text and used as it
            // is for the bar, and 90 or more is Warn.
            if (load != null) s.Rows.Add(Bar(Loc.K("load"), Pct(load.Value / 100), load.Value, load >= 90 ? Level.Warn : Level.Info));
            double? t = AcpiTemp();
            if (t != null)
            {
                // 90 °C or more is Bad with penalty 20, and 80 °C or more is Warn with penalty 10.
                // Below 80 °C the row is Good and there is no Issue.
                Level lv = t >= 90 ? Level.Bad : t >= 80 ? Level.Warn : Level.Good;
                s.Rows.Add(KV("temp_acpi", Deg(t.Value), lv));
                if (lv != Level.Good) r.Issues.Add(new Issue { Text = Loc.K("iss_hot", Loc.N(t.Value, "0")), Level = lv, Penalty = lv == Level.Bad ? 20 : 10 });
            }
        }

        // the warmest ACPI thermal zone in °C; WMI gives tenths of a kelvin
        static double? AcpiTemp()
        {
            // Zero and absent readings are dropped before the maximum is taken.
            var z = Query(Wmi, "SELECT CurrentTemperature FROM MSAcpi_ThermalZoneTemperature")
                .Select(o => Num(o, "CurrentTemperature")).Where(v => v > 0).ToList();
            // Example: 3232 tenths of a kelvin is 323.2 K, which is 50.05 °C.
            return z.Count == 0 ? null : (double?)(z.Max().Value / 10.0 - 273.15);
        }

        // what the CPU stress monitor shows beside the load: clock and temperature now, or null
        internal static string LiveClock()
        {
            // Only the first processor is read, and a fresh query runs each time, since the stress
            // monitor calls this once a second.
            var c = Query(Cimv2, "SELECT CurrentClockSpeed FROM Win32_Processor").FirstOrDefault();
            double? mhz = c == null ? null : Num(c, "CurrentClockSpeed");
            return mhz > 0 ? Loc.N(mhz.Value / 1000, "0.00") + " " + Loc.K("GHz") : null;
        }

        internal static string LiveTemp()
        {
            // Uses the same warmest-zone reading as the CPU card.
            double? t = AcpiTemp();
            return t == null ? null : Deg(t.Value);
        }

        /// <summary>
        /// Integrated adapters share the system memory; they are told by their names (Intel's
        /// UHD, Iris and HD Graphics, AMD's plain Radeon Graphics and Vega, Microsoft's basic
        /// adapter).
        /// </summary>
        static bool IsIntegrated(string name)
        {
            // Any name containing "arc" is taken as discrete before the other checks, even though
            // "intel" would match it.
            string n = name.ToLowerInvariant();
            if (n.Contains("arc")) return false;
            // Matching is on the lower-cased name, so the "(tm)" form and the plain form of the
            // Radeon name both count as integrated.
            return n.Contains("intel") || n.Contains("uhd") || n.Contains("iris") || n.Contains("vega") || n.Contains("basic")
                || n.Contains("radeon(tm) graphics") || n.Contains("radeon graphics");
        }

        static void Gpu(Report r, List<ManagementBaseObject> gpus)
        {
            // The card and its summary are made before the empty check, so a machine without an
            // adapter list still shows the card.
            var s = Card(r, "gpu", "sec_gpu");
            var summary = new Summary { Icon = "gpu", Label = Loc.K("sum_gpu") };
            r.Summaries.Add(summary);
            if (gpus.Count == 0)
            {
                s.Badge = Loc.K("no_data");
                s.Rows.Add(Note("no_gpu"));
                return;
            }
            if (gpus.Count > 1)
            {
                s.Badge = Loc.K("pcs", gpus.Count);
                s.BadgeLevel = Level.Info;
            }
            var names = new List<string>();
            foreach (var g in gpus)
            {
                string name = Str(g, "Name") ?? Loc.K("gpu_adapter");
                // An adapter without a name is never taken as integrated, because the placeholder
                // text would be matched instead of a real name.
                bool igpu = Str(g, "Name") != null && IsIntegrated(name);
                s.Rows.Add(Head(name, Loc.K(igpu ? "integrated" : "discrete")));
                // AdapterRAM is a UInt32, so it tops out at 4 GB.
                double? vram = Num(g, "AdapterRAM");
                // Integrated adapters show any reported memory as extra to the shared RAM, or
                // shared RAM alone; discrete ones show a row only when memory is reported.
                if (igpu) s.Rows.Add(KV("vram", vram > 0 ? Loc.K("plus_shared", Size(vram.Value)) : Loc.K("shared_ram")));
                else if (vram > 0) s.Rows.Add(KV("vram_ded", Size(vram.Value)));
                string mode = Str(g, "VideoModeDescription");
                double? hz = Num(g, "CurrentRefreshRate");
                // Refresh rates of 1 or less are left out of the mode text.
                if (mode != null) s.Rows.Add(KV("display_mode", hz > 1 ? mode + " · " + Loc.N(hz.Value) + " " + Loc.K("Hz") : mode));
                string drv = Str(g, "DriverVersion");
                DateTime? dd = Date(g, "DriverDate");
                // The driver date is appended only when the version row exists.
                if (drv != null) s.Rows.Add(KV("driver", Loc.K("version", drv) + (dd != null ? " · " + Loc.Dt(dd.Value) : "")));
                string status = Str(g, "Status");
                if (status != null)
                {
                    // Any status other than OK, compared without regard to case, is shown as it
                    // stands, marked Bad, and adds an Issue with penalty 10.
                    bool ok = status.Equals("OK", StringComparison.OrdinalIgnoreCase);
                    s.Rows.Add(KV("dev_status", ok ? Loc.K("b_ok") : status, ok ? Level.Good : Level.Bad));
                    if (!ok) r.Issues.Add(new Issue { Text = Loc.K("iss_gpu", status), Level = Level.Bad, Penalty = 10 });
                }
                // Integrated and discrete adapters are listed under separate Fact keys; only a
                // discrete one with known memory carries its size.
                r.Facts.Add(new Fact { Key = igpu ? "li_igpu" : "li_gpu", Value = !igpu && vram > 0 ? name + " (" + Size(vram.Value) + ")" : name });
                // A dedicated card leads the summary.
                if (igpu) names.Add(name);
                else names.Insert(0, name);
            }
            // Example: integrated "A" read first, then discrete "B", makes the list [B, A], so the
            // summary is and_more(B, 1).
            summary.Value = names.Count > 1 ? Loc.K("and_more", names[0], names.Count - 1) : names[0];
        }

        static void Ram(Report r)
        {
            var s = Card(r, "ram", "sec_ram");
            var summary = new Summary { Icon = "ram", Label = Loc.K("sum_ram") };
            r.Summaries.Add(summary);
            // Three queries: the modules, the board's slot count and the memory Windows sees.
            var mods = Query(Cimv2, "SELECT Capacity, Speed, ConfiguredClockSpeed, DeviceLocator, Manufacturer, PartNumber FROM Win32_PhysicalMemory");
            var arr = Query(Cimv2, "SELECT MemoryDevices FROM Win32_PhysicalMemoryArray");
            var os = Query(Cimv2, "SELECT TotalVisibleMemorySize, FreePhysicalMemory FROM Win32_OperatingSystem").FirstOrDefault();
            // Installed capacity (bytes, from the modules) wins; otherwise the visible memory,
            // which WMI gives in KB, is scaled to bytes.
            double installed = mods.Sum(m => Num(m, "Capacity") ?? 0);
            double? visKb = os == null ? null : Num(os, "TotalVisibleMemorySize"), freeKb = os == null ? null : Num(os, "FreePhysicalMemory");
            double total = installed > 0 ? installed : (visKb ?? 0) * 1024;
            // Without any capacity the card gets only a no-data badge and no rows, and the summary
            // Value stays unset.
            if (total <= 0)
            {
                s.Badge = Loc.K("no_data");
                return;
            }
            s.Rows.Add(KV("capacity", Size(total)));
            // The cast to double? makes Max return null on an empty module list instead of
            // throwing, and the null becomes 0.
            double rated = mods.Max(m => (double?)(Num(m, "Speed") ?? 0)) ?? 0;
            string speed = rated > 0 ? Loc.N(rated) + " " + Loc.K("MHz") : null;
            summary.Value = Size(total) + (speed != null ? " · " + speed : "");
            if (visKb > 0 && freeKb != null)
            {
                // Example: 16,000,000 KB visible and 1,200,000 KB free gives 0.925 in use, which
                // is Warn, so an Issue with penalty 5 is added and the summary turns Warn.
                double used = 1 - freeKb.Value / visKb.Value;
                Level lv = used >= 0.9 ? Level.Warn : Level.Info;
                s.Rows.Add(Bar(Loc.K("in_use"), Loc.K("of", Size((visKb.Value - freeKb.Value) * 1024), Size(visKb.Value * 1024)), used * 100, lv));
                if (lv == Level.Warn)
                {
                    r.Issues.Add(new Issue { Text = Loc.K("iss_ram", Pct(used)), Level = Level.Warn, Penalty = 5 });
                    summary.Level = Level.Warn;
                }
            }
            if (speed != null) s.Rows.Add(KV("rated", speed));
            // Slots are summed over all memory arrays; 0 means the board did not report them, and
            // the slots row is then left out.
            double slots = arr.Sum(a => Num(a, "MemoryDevices") ?? 0);
            if (mods.Count > 0)
            {
                s.Badge = Loc.K("modules", mods.Count);
                s.BadgeLevel = Level.Info;
                if (slots > 0) s.Rows.Add(KV("slots", Loc.K("slots_used", mods.Count, Loc.N(slots))));
            }
            for (int i = 0; i < mods.Count; i++)
            {
                var m = mods[i];
                var bits = new List<string>();
                double? cap = Num(m, "Capacity"), sp = Num(m, "Speed"), conf = Num(m, "ConfiguredClockSpeed");
                if (cap > 0) bits.Add(Size(cap.Value));
                foreach (string p in new[] { "Manufacturer", "PartNumber" })
                    if (Str(m, p) != null) bits.Add(Str(m, p));
                // The configured clock shows where it differs from the rated one.
                if (sp > 0) bits.Add(Loc.N(conf > 0 && conf != sp ? conf.Value : sp.Value) + " " + Loc.K("MHz"));
                // The label is the slot's own locator, or else a 1-based "slot n".
                s.Rows.Add(new Row { Kind = RowKind.KV, Label = Str(m, "DeviceLocator") ?? Loc.K("slot_n", i + 1), Value = string.Join(" · ", bits) });
            }
            // One module leaves dual-channel unused where a second slot exists.
            if (mods.Count == 1 && slots != 1) s.Rows.Add(Note("single_mod", Level.Info));
            // The breakdown appears only when every module has the same, positive capacity.
            // Example: two 8 GB modules give " (2 × 8 GB)".
            string each = mods.Count > 0 && mods.All(m => Num(m, "Capacity") == Num(mods[0], "Capacity")) && Num(mods[0], "Capacity") > 0
                        ? " (" + mods.Count + " × " + Size(Num(mods[0], "Capacity").Value) + ")" : "";
            // The Fact repeats the summary text (size and rated speed) plus that breakdown.
            r.Facts.Add(new Fact { Key = "li_ram", Value = summary.Value + each });
        }

        static string BusName(double? bus)
        {
            // A null bus becomes 0, and every code not listed gives null, so Disks falls back to
            // Win32_DiskDrive's InterfaceType.
            switch ((int)(bus ?? 0))
            {
                case 1: return "SCSI";
                case 3: return "ATA";
                case 6: return "Fibre Channel";
                case 7: return "USB";
                case 8: return "RAID";
                case 9: return "iSCSI";
                case 10: return "SAS";
                case 11: return "SATA";
                case 12: return "SD";
                case 13: return "MMC";
                case 17: return "NVMe";
                default: return null;
            }
        }

        static void Disks(Report r, bool admin)
        {
            var s = Card(r, "disk", "sec_disk");
            var summary = new Summary { Icon = "disk", Label = Loc.K("sec_disk") };
            r.Summaries.Add(summary);
            // Storage's classes supply media, bus, health and wear; the reliability counters
            // usually need administrator rights, as the note near the end of the step says.
            var phys = Query(Storage, "SELECT FriendlyName, MediaType, BusType, Size, SpindleSpeed, HealthStatus, DeviceId FROM MSFT_PhysicalDisk");
            var rel = Query(Storage, "SELECT DeviceId, Temperature, TemperatureMax, Wear, PowerOnHours, ReadErrorsUncorrected FROM MSFT_StorageReliabilityCounter");
            var drives = Query(Cimv2, "SELECT Index, Model, Size, InterfaceType, Status FROM Win32_DiskDrive");
            // A failure prediction on any drive is enough to mark the whole card Bad later.
            bool predicted = Query(Wmi, "SELECT PredictFailure FROM MSStorageDriver_FailurePredictStatus").Any(o => Bool(o, "PredictFailure") == true);
            Level worst = Level.Good;
            var sums = new List<string>();
            // The count comes from Storage's disks when there are any, otherwise from
            // Win32_DiskDrive.
            int n = phys.Count > 0 ? phys.Count : drives.Count;
            for (int i = 0; i < n; i++)
            {
                // Storage's disks lead; Win32_DiskDrive fills in where that namespace is absent and
                // gives the Windows status of the same disk (its Index is the DeviceId).
                var p = i < phys.Count ? phys[i] : null;
                string id = p != null ? Str(p, "DeviceId") : null;
                // With Storage data, the Windows disk is found by writing its Index as invariant
                // text and comparing it with DeviceId; without it, disks are paired by position.
                var d = p != null ? drives.FirstOrDefault(x => Num(x, "Index") != null && Num(x, "Index").Value.ToString(Inv) == id) : drives[i];
                // Reliability counters are looked up only when a DeviceId is known.
                var c = id != null ? rel.FirstOrDefault(x => Str(x, "DeviceId") == id) : null;
                // The name falls back from FriendlyName to the Windows model, and then to "disk
                // n".
                string name = (p != null ? Str(p, "FriendlyName") : null) ?? (d != null ? Str(d, "Model") : null) ?? Loc.K("disk") + " " + (i + 1);
                double size = (p != null ? Num(p, "Size") : null) ?? (d != null ? Num(d, "Size") : null) ?? 0;
                double media = (p != null ? Num(p, "MediaType") : null) ?? 0;
                // Media types 4 and 5 count as solid state for the wear and heat rules; the type
                // row shows 4 as SSD, 3 as HDD and 5 as SCM.
                bool ssd = media == 4 || media == 5;
                double? bus = p != null ? Num(p, "BusType") : null;
                // Bus types 14 and 15 are shown as virtual, and that label wins over any media
                // type.
                bool virt = bus == 14 || bus == 15;
                Level lv = Level.None;
                var rows = new List<Row>();
                // worse only ever raises lv. It relies on Level's order, in which a later value
                // counts as worse.
                Action<Level> worse = x => { if (x > lv) lv = x; };

                string type = virt ? Loc.K("virtual") : media == 4 ? "SSD" : media == 3 ? "HDD" : media == 5 ? "SCM" : null;
                if (type != null) rows.Add(KV("type", type));
                string bn = BusName(bus) ?? (d != null ? Str(d, "InterfaceType") : null);
                if (bn != null) rows.Add(KV("interface", bn));
                // Example: 512e9 bytes gives "512 GB", and "477 GB" as Windows counts it (512e9 /
                // 1024³ = 476.8).
                if (size > 0) rows.Add(KV("capacity", Loc.N(size / 1e9, "#,0") + " " + Loc.K("GB") + " · " + Loc.K("in_windows", Size(size))));
                double? rpm = p != null ? Num(p, "SpindleSpeed") : null;
                // A spindle speed of 0 (solid state) and the UInt32 maximum are both left out.
                if (rpm > 0 && rpm < uint.MaxValue) rows.Add(KV("spindle", Loc.N(rpm.Value) + " " + Loc.K("rpm")));

                double? health = p != null ? Num(p, "HealthStatus") : null;
                // HealthStatus 0 is Good, 1 is Warn with penalty 15 and 2 is Bad with penalty 35;
                // any other value changes nothing.
                if (health == 0) worse(Level.Good);
                else if (health == 1)
                {
                    worse(Level.Warn);
                    r.Issues.Add(new Issue { Text = Loc.K("iss_disk_warn", name), Level = Level.Warn, Penalty = 15 });
                }
                else if (health == 2)
                {
                    worse(Level.Bad);
                    r.Issues.Add(new Issue { Text = Loc.K("iss_disk_bad", name), Level = Level.Bad, Penalty = 35 });
                }
                string status = d != null ? Str(d, "Status") : null;
                // A Windows status other than OK is Bad with penalty 20, in addition to any issue
                // from Storage's health.
                if (status != null && !status.Equals("OK", StringComparison.OrdinalIgnoreCase))
                {
                    worse(Level.Bad);
                    r.Issues.Add(new Issue { Text = Loc.K("iss_disk_status", name, status), Level = Level.Bad, Penalty = 20 });
                }
                else if (status != null) worse(Level.Good);

                double? left = null;
                if (c != null)
                {
                    double? wear = Num(c, "Wear");
                    if (ssd && wear != null)
                    {
                        // Life left is 100 minus the wear counter, floored at 0, and only for
                        // solid-state disks. Example: wear 78 gives 22 left, a Warn bar and an SSD
                        // Issue.
                        left = Math.Max(0, 100 - wear.Value);
                        var iss = SsdIssue(name, left.Value);
                        // With no Issue the life bar is Good.
                        Level l2 = iss == null ? Level.Good : iss.Level;
                        rows.Add(Bar(Loc.K("ssd_life"), Loc.K("left", Pct(left.Value / 100)), left.Value, l2));
                        worse(l2);
                        if (iss != null) r.Issues.Add(iss);
                    }
                    double? t = Num(c, "Temperature"), tmax = Num(c, "TemperatureMax");
                    if (t > 0)
                    {
                        // An absent TemperatureMax becomes 0, so DiskHot uses its default limits.
                        bool hot = DiskHot(t.Value, tmax ?? 0, ssd);
                        // With a reported maximum the row shows both values; without one, just the
                        // reading.
                        rows.Add(KV("temperature", tmax > 0 ? Loc.K("threshold", Loc.N(t.Value), Loc.N(tmax.Value)) : Deg(t.Value), hot ? Level.Warn : Level.None));
                        if (hot)
                        {
                            worse(Level.Warn);
                            r.Issues.Add(new Issue { Text = Loc.K("iss_disk_hot", name, Loc.N(t.Value)), Level = Level.Warn, Penalty = 10 });
                        }
                    }
                    double? poh = Num(c, "PowerOnHours");
                    if (poh != null) rows.Add(KV("poh", Hours(poh.Value)));
                    double? err = Num(c, "ReadErrorsUncorrected");
                    if (err != null)
                    {
                        // Zero uncorrected read errors is a Good row; any higher count is Bad with
                        // penalty 20.
                        rows.Add(KV("errors", Loc.N(err.Value), err > 0 ? Level.Bad : Level.Good));
                        if (err > 0)
                        {
                            worse(Level.Bad);
                            r.Issues.Add(new Issue { Text = Loc.K("iss_disk_err", name, Loc.N(err.Value)), Level = Level.Bad, Penalty = 20 });
                        }
                    }
                }
                // The header badge follows the disk's worst level; a disk with no readings at all
                // keeps None and shows no data.
                s.Rows.Add(Head(name, Loc.K(lv == Level.Bad ? "failing" : lv == Level.Warn ? "warning" : lv == Level.Good ? "healthy" : "no_data"), lv));
                s.Rows.AddRange(rows);
                // worst starts at Good, so disks without readings still leave the card badge at
                // OK.
                if (lv > worst) worst = lv;
                string sz = size > 0 ? " " + Loc.N(size / 1e9, "#,0") + " " + Loc.K("GB") : "";
                // The summary names the type, or the name when the type is unknown, with the
                // decimal size, for example "SSD 512 GB".
                sums.Add((type ?? name) + sz);
                // None and Good both give li_ok.
                string state = Loc.K(lv == Level.Bad ? "li_bad" : lv == Level.Warn ? "li_warn" : "li_ok");
                r.Facts.Add(new Fact { Key = "li_disk", Value = name + sz + " — " + state + (left != null ? ", " + Loc.K("li_life", Pct(left.Value / 100)) : "") });
            }
            if (predicted)
            {
                // A failure prediction forces the card to Bad, whatever the disks themselves
                // reported.
                worst = Level.Bad;
                s.Rows.Add(Note("smart_fail", Level.Bad));
                r.Issues.Add(new Issue { Text = Loc.K("iss_smart"), Level = Level.Bad, Penalty = 30 });
            }
            // Without administrator rights Windows gives no reliability counters.
            if (!admin && rel.Count == 0 && n > 0) s.Rows.Add(Note("admin_disk"));

            // Only DriveType 3, local fixed disks, is listed.
            var parts = Query(Cimv2, "SELECT DeviceID, Size, FreeSpace, DriveType FROM Win32_LogicalDisk WHERE DriveType = 3");
            if (parts.Count > 0) s.Rows.Add(Head(Loc.K("partitions")));
            foreach (var p in parts)
            {
                double size = Num(p, "Size") ?? 0, free = Num(p, "FreeSpace") ?? 0;
                // Partitions without a size are skipped, so the division below never sees zero.
                if (size <= 0) continue;
                string dev = Str(p, "DeviceID") ?? "?";
                bool full = PartitionFull(size, free);
                // The bar shows the share in use, while the text shows free space of total.
                s.Rows.Add(Bar(dev, Loc.K("free_of", Size(free), Size(size)), (size - free) / size * 100, full ? Level.Warn : Level.Info));
                if (full) r.Issues.Add(new Issue { Text = Loc.K("iss_full", dev), Level = Level.Warn, Penalty = 5 });
            }
            // With no physical disk found, the partitions above still show, but the card gets a
            // no-data badge and the summary Value stays unset.
            if (n == 0)
            {
                s.Badge = Loc.K("no_data");
                return;
            }
            // Warn or Bad gives the problem badge; anything milder gives OK.
            s.Badge = Loc.K(worst >= Level.Warn ? "b_problem" : "b_ok");
            s.BadgeLevel = worst;
            summary.Value = string.Join(" + ", sums);
            summary.Level = worst;
        }

        // the battery card; true when a battery was found
        static bool Battery(Report r)
        {
            // The card and its summary are marked laptop-only, so the page can hide them on a
            // desktop.
            var s = Card(r, "battery", "sec_bat", true);
            var summary = new Summary { Icon = "battery", Label = Loc.K("sec_bat"), LaptopOnly = true };
            r.Summaries.Add(summary);
            var bats = Query(Cimv2, "SELECT Name, EstimatedChargeRemaining, EstimatedRunTime, Chemistry, BatteryStatus FROM Win32_Battery");
            // Without a battery the step returns false and leaves IsLaptop as it was.
            if (bats.Count == 0)
            {
                s.Badge = Loc.K("b_none");
                s.Rows.Add(Note("bat_none", Level.Warn));
                s.Rows.Add(Note("bat_none_note"));
                summary.Value = Loc.K("bat_none_sum");
                return false;
            }
            // Any battery marks the machine as a laptop.
            r.IsLaptop = true;
            var b = bats[0];
            // Capacities add up over every battery pack; cycles are those of the most used one.
            double design = Query(Wmi, "SELECT DesignedCapacity FROM BatteryStaticData").Sum(o => Num(o, "DesignedCapacity") ?? 0);
            double full = Query(Wmi, "SELECT FullChargedCapacity FROM BatteryFullChargedCapacity").Sum(o => Num(o, "FullChargedCapacity") ?? 0);
            // Zero and absent counts are dropped. Max over the remaining nullable values gives
            // null when none are left, and the cycles row then shows its not-available text.
            double? cycles = Query(Wmi, "SELECT CycleCount FROM BatteryCycleCount").Select(o => Num(o, "CycleCount")).Where(v => v > 0).Max();
            // Only the first status instance is read; it may be null.
            var st = Query(Wmi, "SELECT RemainingCapacity, ChargeRate, DischargeRate, Voltage, PowerOnline, Charging FROM BatteryStatus").FirstOrDefault();

            s.Rows.Add(Head(Str(b, "Name") ?? Loc.K("battery")));
            string cyc = cycles != null ? Loc.N(cycles.Value) : null;
            if (design > 0 && full > 0)
            {
                // Health is capped at 1, so a pack reading above its design shows 100%. Example:
                // 41000 of 50000 mWh gives 0.82.
                double health = Math.Min(1, full / design);
                Issue iss = BatteryIssue(health);
                // An Info issue, 70% to 85% health, still counts as Good for the badge and bar,
                // though the Issue itself is still added.
                Level lv = iss == null || iss.Level == Level.Info ? Level.Good : iss.Level;
                s.Badge = Loc.K(lv == Level.Good ? "bat_good" : lv == Level.Warn ? "bat_worn" : "bat_replace");
                s.BadgeLevel = lv;
                // 95% or more is shown as like new.
                s.Rows.Add(Bar(Loc.K("bat_health"), health >= 0.95 ? Loc.K("like_new", Pct(health)) : Pct(health), health * 100, lv));
                s.Rows.Add(KV("wear", Pct(1 - health)));
                s.Rows.Add(KV("design_cap", Loc.N(design) + " " + Loc.K("mWh")));
                s.Rows.Add(KV("full_cap", Loc.N(full) + " " + Loc.K("mWh")));
                if (iss != null) r.Issues.Add(iss);
                summary.Value = cyc != null ? Loc.K("sum_bat_cyc", Pct(health), cyc) : Loc.K("sum_bat", Pct(health));
                summary.Level = lv;
                r.Facts.Add(new Fact { Key = "li_bat", LaptopOnly = true, Value = Loc.K("li_bat_v", Pct(health)) + (cyc != null ? ", " + Loc.K("li_cycles", cyc) : "") });
            }
            else
            {
                s.Badge = Loc.K("no_data");
                s.Rows.Add(Note("no_capacity", Level.Info));
                summary.Value = Loc.K("bat_no_cap");
            }
            // The cycles row is always present, even when the capacities are missing.
            s.Rows.Add(KV("cycles", cyc ?? Loc.K("cycles_na")));
            double? charge = Num(b, "EstimatedChargeRemaining");
            // A charge below 15% is Warn.
            if (charge != null) s.Rows.Add(Bar(Loc.K("charge_now"), Pct(charge.Value / 100), charge.Value, charge < 15 ? Level.Warn : Level.Info));
            bool? online = st != null ? Bool(st, "PowerOnline") : null, charging = st != null ? Bool(st, "Charging") : null;
            // Without the root\WMI status, Win32_Battery's status says it: 1 is discharging.
            if (online == null && Num(b, "BatteryStatus") != null) online = Num(b, "BatteryStatus") != 1;
            // charging only matters when power is online: on AC it chooses between charging and
            // plain AC.
            if (online != null) s.Rows.Add(KV("power", Loc.K(online.Value ? (charging == true ? "ac_charging" : "ac") : "on_battery")));
            double? drain = st != null ? Num(st, "DischargeRate") : null, rate = st != null ? Num(st, "ChargeRate") : null;
            // The rates are in milliwatts. Example: a DischargeRate of 12500 shows as 12.5 W, and
            // only while on battery.
            if (online == false && drain > 0) s.Rows.Add(KV("drain", Loc.N(drain.Value / 1000, "0.0") + " " + Loc.K("W")));
            if (charging == true && rate > 0) s.Rows.Add(KV("charge_rate", Loc.N(rate.Value / 1000, "0.0") + " " + Loc.K("W")));
            // 71582788 minutes is what Windows gives while on AC power.
            double? run = Num(b, "EstimatedRunTime");
            // The run time shows only on battery. Example: 185 minutes gives span_h(3, 5).
            if (online == false && run > 0 && run < 71582788) s.Rows.Add(KV("time_left", Span(TimeSpan.FromMinutes(run.Value))));
            double? mv = st != null ? Num(st, "Voltage") : null;
            // The voltage is in millivolts, so 11400 shows as 11.40 V.
            if (mv > 0) s.Rows.Add(KV("voltage", Loc.N(mv.Value / 1000, "0.00") + " " + Loc.K("V")));
            string chem = ChemistryKey(Num(b, "Chemistry"));
            if (chem != null) s.Rows.Add(KV("chemistry", Loc.K(chem)));
            return true;
        }

        // Win32_Battery's Chemistry codes
        static string ChemistryKey(double? code)
        {
            // Only the four listed codes get a text; any other code, or none, adds no chemistry
            // row.
            switch ((int)(code ?? 0))
            {
                case 3: return "chem_pb";
                case 5: return "chem_nimh";
                case 6: return "chem_liion";
                case 8: return "chem_lipo";
                default: return null;
            }
        }

        static void Board(Report r)
        {
            var s = Card(r, "board", "sec_board");
            var bb = Query(Cimv2, "SELECT Manufacturer, Product FROM Win32_BaseBoard").FirstOrDefault();
            var bios = Query(Cimv2, "SELECT Manufacturer, SMBIOSBIOSVersion, ReleaseDate FROM Win32_BIOS").FirstOrDefault();
            if (bb != null)
            {
                // Maker and product are joined, leaving out any that are missing; when both are
                // missing there is no row.
                string board = string.Join(" ", new[] { Str(bb, "Manufacturer"), Str(bb, "Product") }.Where(x => x != null));
                if (board.Length > 0) s.Rows.Add(KV("board", board));
            }
            if (bios != null)
            {
                var bits = new List<string>();
                if (Str(bios, "Manufacturer") != null) bits.Add(Str(bios, "Manufacturer"));
                // The version goes through the version marker, and the release date is shown as a
                // local date.
                if (Str(bios, "SMBIOSBIOSVersion") != null) bits.Add(Loc.K("version", Str(bios, "SMBIOSBIOSVersion")));
                DateTime? rd = Date(bios, "ReleaseDate");
                if (rd != null) bits.Add(Loc.Dt(rd.Value));
                if (bits.Count > 0) s.Rows.Add(KV("bios_vendor", string.Join(" · ", bits)));
            }
            // The badge depends only on whether the board and BIOS added any row.
            if (s.Rows.Count == 0) s.Badge = Loc.K("no_data");
        }

        static void Os(Report r, bool battery)
        {
            var s = Card(r, "os", "sec_os");
            var os = Query(Cimv2, "SELECT Caption, Version, BuildNumber, InstallDate, LastBootUpTime FROM Win32_OperatingSystem").FirstOrDefault();
            // Without WMI, .NET's own OS version names the system.
            string caption = (os != null ? Str(os, "Caption") : null) ?? Environment.OSVersion.VersionString;
            s.Rows.Add(Head(caption));
            r.Facts.Add(new Fact { Key = "li_os", Value = caption });
            if (r.DeviceTitle != null) s.Rows.Add(KV("device", r.DeviceTitle));
            s.Rows.Add(KV("pc_name", r.PcName));
            s.Rows.Add(KV("user", Environment.UserName));
            // The battery decides laptop mode, and its own card shows only there.
            s.Rows.Add(KV("battery", Loc.K(battery ? "present" : "none")));
            // Without WMI only the header and the device, PC, user and battery rows are shown.
            if (os == null) return;
            string ver = Str(os, "Version"), build = Str(os, "BuildNumber");
            // Example: Version "10.0.22631" ends with BuildNumber "22631", so only the version
            // shows; otherwise both are joined.
            if (ver != null || build != null) s.Rows.Add(KV("build", ver != null && build != null && !ver.EndsWith(build) ? Loc.K("version", ver) + " · " + build : ver ?? build));
            DateTime? inst = Date(os, "InstallDate"), boot = Date(os, "LastBootUpTime");
            if (inst != null) s.Rows.Add(KV("installed", Loc.Dt(inst.Value)));
            // Uptime is the report's time minus the last boot.
            if (boot != null) s.Rows.Add(KV("uptime", Span(r.Time - boot.Value)));
        }

        // WMI gives a monitor's texts as UInt16 arrays of characters, padded with zeros
        static string Chars(object v)
        {
            var a = v as ushort[];
            if (a == null) return null;
            // Characters are read up to the first zero, and the result is trimmed; an empty string
            // gives null.
            string s = new string(a.TakeWhile(c => c != 0).Select(c => (char)c).ToArray()).Trim();
            return s.Length == 0 ? null : s;
        }

        static void Displays(Report r, List<ManagementBaseObject> gpus)
        {
            var s = Card(r, "monitor", "sec_mon");
            // The three monitor lists and the screen list are matched by position.
            var ids = Query(Wmi, "SELECT UserFriendlyName, ManufacturerName, YearOfManufacture FROM WmiMonitorID");
            var prm = Query(Wmi, "SELECT MaxHorizontalImageSize, MaxVerticalImageSize FROM WmiMonitorBasicDisplayParams");
            var con = Query(Wmi, "SELECT VideoOutputTechnology FROM WmiMonitorConnectionParams");
            Screen[] screens;
            // A failure to list the screens leaves an empty array, so only WMI's monitors are
            // counted.
            try { screens = Screen.AllScreens; }
            catch { screens = new Screen[0]; }
            // One refresh rate, from the first adapter reporting more than 1 Hz, is shown for
            // every monitor.
            double? hz = gpus.Select(g => Num(g, "CurrentRefreshRate")).FirstOrDefault(v => v > 1);
            // The count is the larger of the screens and the WMI IDs, so a monitor known to only
            // one side still gets a card entry.
            int n = Math.Max(screens.Length, ids.Count);
            if (n == 0) s.Badge = Loc.K("no_data");
            else if (n > 1)
            {
                s.Badge = Loc.K("pcs", n);
                s.BadgeLevel = Level.Info;
            }
            for (int i = 0; i < n; i++)
            {
                Screen sc = i < screens.Length ? screens[i] : null;
                var id = i < ids.Count ? ids[i] : null;
                // The friendly name is used first, and the manufacturer code when it is missing.
                string name = id != null ? Chars(V(id, "UserFriendlyName")) ?? Chars(V(id, "ManufacturerName")) : null;
                // Output technology 0x80000000 is an internal panel, 6 LVDS, 11 embedded
                // DisplayPort and 13 embedded UDI: a laptop's own screen.
                double? tech = i < con.Count ? Num(con[i], "VideoOutputTechnology") : null;
                bool builtin = tech == 0x80000000 || tech == 6 || tech == 11 || tech == 13;
                string title = name ?? Loc.K("monitor_n", i + 1);
                if (builtin) title = Loc.K("builtin", title);
                bool primary = sc != null && sc.Primary;
                // The primary screen's badge says primary; the others show the refresh rate when
                // one is known.
                s.Rows.Add(Head(title, primary ? Loc.K("primary_b") : hz > 1 ? Loc.N(hz.Value) + " " + Loc.K("HZB") : null));
                string res = sc != null ? Loc.N(sc.Bounds.Width, "0") + " × " + Loc.N(sc.Bounds.Height, "0") : null;
                if (res != null) s.Rows.Add(KV("resolution", res));
                if (hz > 1) s.Rows.Add(KV("refresh", Loc.N(hz.Value) + " " + Loc.K("Hz")));
                double? w = i < prm.Count ? Num(prm[i], "MaxHorizontalImageSize") : null, h = i < prm.Count ? Num(prm[i], "MaxVerticalImageSize") : null;
                string inch = null;
                if (w > 0 && h > 0)
                {
                    // Sizes are in centimetres. Example: 34 × 19 cm gives √(1156 + 361) = 38.95
                    // cm, which is 15.3 inches.
                    inch = Loc.K("inch", Loc.N(Math.Sqrt(w.Value * w.Value + h.Value * h.Value) / 2.54, "0.0"));
                    s.Rows.Add(KV("diagonal", inch));
                }
                double? year = id != null ? Num(id, "YearOfManufacture") : null;
                if (year > 0) s.Rows.Add(KV("year", Loc.N(year.Value, "0")));
                if (primary) s.Rows.Add(KV("role", Loc.K("primary")));
                // The listing names the laptop's own screen, or else the primary one.
                if ((builtin || primary && !r.Facts.Any(f => f.Key == "li_screen")) && (inch != null || res != null))
                {
                    // A built-in screen replaces any earlier screen Fact; a primary one is used
                    // only when no screen Fact exists yet.
                    r.Facts.RemoveAll(f => f.Key == "li_screen");
                    r.Facts.Add(new Fact { Key = "li_screen", Value = string.Join(", ", new[] { inch, res }.Where(x => x != null)) });
                }
            }
        }

        static void Network(Report r)
        {
            var s = Card(r, "net", "sec_net");
            NetworkInterface[] nics;
            try { nics = NetworkInterface.GetAllNetworkInterfaces(); }
            catch { nics = new NetworkInterface[0]; }
            // Loopback and tunnel adapters are left out. OrderBy is stable, so connected adapters
            // come first and each group keeps the system's order.
            var list = nics.Where(x => x.NetworkInterfaceType != NetworkInterfaceType.Loopback && x.NetworkInterfaceType != NetworkInterfaceType.Tunnel)
                           .OrderBy(x => x.OperationalStatus == OperationalStatus.Up ? 0 : 1).ToList();
            if (list.Count == 0) s.Badge = Loc.K("no_data");
            foreach (var nic in list)
            {
                bool up = nic.OperationalStatus == OperationalStatus.Up;
                // The description is preferred, and the short name is used when it is blank.
                string name = string.IsNullOrWhiteSpace(nic.Description) ? nic.Name : nic.Description;
                s.Rows.Add(Head(name, Loc.K(up ? "connected" : "disconnected"), up ? Level.Good : Level.None));
                bool wifi = nic.NetworkInterfaceType == NetworkInterfaceType.Wireless80211;
                // Any type other than Wi-Fi is shown by its enum name.
                s.Rows.Add(KV("type", wifi ? "Wi-Fi" : nic.NetworkInterfaceType.ToString()));
                long speed = 0;
                // A failed Speed read leaves 0, and the link row is then left out.
                try { speed = nic.Speed; }
                catch { }
                // Example: 866,700,000 bit/s shows as 867 Mbps, and 2,500,000,000 as 2.5 Gbps.
                if (up && speed > 0)
                    s.Rows.Add(KV("link_speed", speed >= 1000000000 ? Loc.N(speed / 1e9, "0.#") + " " + Loc.K("Gbps") : Loc.N(speed / 1e6, "0") + " " + Loc.K("Mbps")));
                try
                {
                    // Only IPv4 addresses are listed, and a failure here drops only the address
                    // row.
                    var ips = nic.GetIPProperties().UnicastAddresses.Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork).Select(a => a.Address.ToString()).ToList();
                    if (ips.Count > 0) s.Rows.Add(KV("ip", string.Join(", ", ips)));
                }
                catch { }
                // The first Wi-Fi adapter in the sorted list names the Fact, so a connected one
                // comes ahead of a disconnected one.
                if (wifi && !r.Facts.Any(f => f.Key == "li_wifi")) r.Facts.Add(new Fact { Key = "li_wifi", Value = name });
            }
        }
    }
}
