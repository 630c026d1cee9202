/*
 * Checks the main form, the sky painter and the font choice per language. The form runs through
 * Repository.WithForm, and its private fields are read by reflection. A sky painted twice with one
 * seed must give identical PNG bytes. Language 5 must switch both the body and display fonts to
 * the CJK family.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using Xunit;

namespace AtlasNebula.Tests
{
    public class StartTests
    {
        [Fact]
        public void TheMainFormScansAndBuildsItsPage()
        {
            Repository.WithForm("laptop.wmi", f =>
            {
                var page = Repository.Field<Bitmap>(f, "page");
                var report = Repository.Field<Report>(f, "report");
                Assert.False(Repository.Field<bool>(f, "loading"));
                // The page is as wide as the client area and taller than it, so it does not fit
                // the window at once.
                Assert.Equal(f.ClientSize.Width, page.Width);
                Assert.True(page.Height > f.ClientSize.Height);
                Assert.Equal(9, report.Sections.Count);
                // The scan found a laptop, so the form switched to laptop mode by itself.
                Assert.True(Repository.Field<bool>(f, "laptopMode"));
            });
        }

        [Fact]
        public void TheSameSeedPaintsTheSameSky()
        {
            // The PNG bytes are compared, so the same seed must give the same pixels, and a
            // different seed must change them.
            byte[] a = Sky(1977), b = Sky(1977), c = Sky(7);
            Assert.Equal(a, b);
            Assert.NotEqual(a, c);
        }

        static byte[] Sky(int seed)
        {
            using (var bmp = new Bitmap(320, 200))
            using (var ms = new MemoryStream())
            {
                using (var g = Graphics.FromImage(bmp)) Space.Paint(g, 320, 200, 1f, seed);
                bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                return ms.ToArray();
            }
        }

        [Fact]
        public void ChineseTextDrawsInTheCjkFamily()
        {
            try
            {
                Loc.Set(5);
                Theme.ApplyLanguage();
                Assert.Same(Theme.Cjk, Theme.Body);
                Assert.Same(Theme.Cjk, Theme.Display);
                Loc.Set(0);
                Theme.ApplyLanguage();
                Assert.Same(Theme.Latin, Theme.Body);
            }
            finally
            {
                // Language 0 and its fonts are restored even when an assert fails, since both are
                // global.
                Loc.Set(0);
                Theme.ApplyLanguage();
            }
        }
    }
}
