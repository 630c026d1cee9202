using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace AtlasNebula.Tests
{
    public class CollectorTests
    {
        [Fact]
        public void CollectReadsTheRepositoryStepByStep()
        {
            Repository.Use("laptop.wmi");
            Loc.Set(0);
            var steps = new List<Tuple<string, int>>();
            // Collect reports each step as a key and a percentage through the callback, and the
            // list keeps them in call order.
            var raw = Collector.Collect((k, p) => steps.Add(Tuple.Create(k, p)));
            Assert.Equal(new[] { "st_system", "st_cpu", "st_gpu", "st_ram", "st_disk", "st_bat", "st_board", "st_os", "st_mon", "st_net", "st_done" },
                         steps.Select(s => s.Item1));
            // The final step, st_done, reports 100.
            Assert.Equal(100, steps.Last().Item2);
            var r = raw.Localized();
            // Sections come in this fixed order, and the lookups below find them by Icon.
            Assert.Equal(new[] { "cpu", "gpu", "ram", "disk", "battery", "board", "os", "monitor", "net" }, r.Sections.Select(s => s.Icon));
            Assert.True(r.IsLaptop);
            Assert.Equal("Lenovo ThinkPad T14 Gen 2", r.DeviceTitle);
            Assert.True(r.Sections.Single(s => s.Icon == "battery").LaptopOnly);
            // A healthy laptop may still list issues, but none of them carries a penalty, so both
            // scores stay at 100.
            Assert.DoesNotContain(r.Issues, i => i.Penalty > 0);
            Assert.Equal(100, r.Score(true));
            var disk = r.Sections.Single(s => s.Icon == "disk");
            // Disk rows give SSD wear as the life left and each partition as free space of total.
            // The 188 and 476 GB come from the file.
            Assert.Contains(disk.Rows, w => w.Label == "SSD life" && w.Value == "96% left");
            Assert.Contains(disk.Rows, w => w.Label == "C:" && w.Value == "188 GB free of 476 GB");
            Assert.Equal("LEN (built-in)", r.Sections.Single(s => s.Icon == "monitor").Rows[0].Label);
        }

        [Fact]
        public void AWornLaptopGetsItsIssuesAndALowerScore()
        {
            var r = Repository.Scan("worn.wmi").Localized();
            var texts = r.Issues.Where(i => i.Penalty > 0).Select(i => i.Text).ToList();
            Assert.Contains("Battery worn: 60% of capacity left", texts);
            Assert.Contains("SSD \"Samsung SSD 980 PRO 512GB\" is nearly worn out (7% left)", texts);
            Assert.Contains("Drive \"WDC WD10SPZX-22Z10T1\" is failing — back up your data", texts);
            Assert.Contains("Drive C: is almost full", texts);
            Assert.Contains("High temperature: 85 °C", texts);
            // Exactly these five issues carry penalties.
            Assert.Equal(5, texts.Count);
            // The penalties total 90 in laptop mode but only 80 outside it, so the LaptopOnly
            // issues account for 10 points.
            Assert.Equal(10, r.Score(true));
            Assert.Equal(20, r.Score(false));
            Assert.Equal("PROBLEM", r.Sections.Single(s => s.Icon == "disk").Badge);
            Assert.Equal("WORN", r.Sections.Single(s => s.Icon == "battery").Badge);
        }

        [Fact]
        public void AnEmptyRepositoryGivesTheNoDataTexts()
        {
            // With no file set, every query returns no instances, and each section falls back to
            // its no-data text.
            var r = Repository.Scan(null).Localized();
            // All nine sections are still built with no data.
            Assert.Equal(9, r.Sections.Count);
            Assert.False(r.IsLaptop);
            Assert.Equal("Unknown processor", r.Sections[0].Rows[0].Label);
            Assert.Equal("NO DATA", r.Sections[0].Badge);
            Assert.Equal("No graphics adapters found", r.Sections[1].Rows[0].Label);
            Assert.Equal("NO DATA", r.Sections.Single(s => s.Icon == "disk").Badge);
            Assert.Equal("Battery not detected", r.Sections.Single(s => s.Icon == "battery").Rows[0].Label);
            Assert.Equal("not detected", r.Summaries.Single(s => s.Icon == "battery").Value);
            // The computer name comes from Environment, so it shows even with an empty repository.
            Assert.Contains(r.Sections.Single(s => s.Icon == "os").Rows, w => w.Label == "Computer name" && w.Value == Environment.MachineName);
            Assert.Equal(100, r.Score(true));
        }

        [Fact]
        public void TheRulesTheIssuesRestOn()
        {
            Loc.Set(0);
            // battery health bands
            Assert.Null(Collector.BatteryIssue(0.85));
            Assert.Equal("Noticeable battery wear: 16%", Loc.X(Collector.BatteryIssue(0.84).Text));
            Assert.Equal(Level.Warn, Collector.BatteryIssue(0.69).Level);
            Assert.Equal(Level.Bad, Collector.BatteryIssue(0.49).Level);
            Assert.True(Collector.BatteryIssue(0.49).LaptopOnly);
            // SSD life bands
            Assert.Null(Collector.SsdIssue("x", 31));
            Assert.Equal(Level.Warn, Collector.SsdIssue("x", 30).Level);
            Assert.Equal(Level.Bad, Collector.SsdIssue("x", 10).Level);
            // drive temperature: the drive's own limit, else 70 °C for an SSD and 55 °C for a disk
            Assert.False(Collector.DiskHot(69, 0, true));
            // Reaching the limit counts as hot. A limit of 0 means the default applies, and a disk
            // at 65 under its own limit of 70 is not hot, even though 65 is above 55.
            Assert.True(Collector.DiskHot(70, 0, true));
            Assert.True(Collector.DiskHot(55, 0, false));
            Assert.False(Collector.DiskHot(65, 70, false));
            Assert.True(Collector.DiskHot(60, 60, true));
            // partition fill
            Assert.False(Collector.PartitionFull(100, 11));
            Assert.True(Collector.PartitionFull(100, 10));
            Assert.False(Collector.PartitionFull(0, 0));
            // portable chassis types
            Assert.True(Collector.IsPortable(new ushort[] { 10 }));
            Assert.True(Collector.IsPortable(new ushort[] { 3, 31 }));
            Assert.False(Collector.IsPortable(new ushort[] { 3 }));
            Assert.False(Collector.IsPortable(null));
        }
    }
}
