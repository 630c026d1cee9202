/*
 * Shows a borderless, DPI-scaled window that runs Collector on a background thread and shows an
 * animated loading screen until the report arrives. The report is then displayed as a single
 * pre-rendered page bitmap, scrolled beneath a hand-painted title bar and bottom toolbar. Each
 * paint records named hit rectangles that the mouse handlers look up, and a click acts only when
 * press and release land on the same name. Clocks and the benchmark card are redrawn live over the
 * cached page. Benchmarks and stress tests run off the UI thread and request repaints through
 * BeginInvoke. The report can be exported as PNG or text, or copied to the clipboard.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Timer = System.Windows.Forms.Timer;

namespace AtlasNebula {
    internal sealed class MainForm : Form {
        [DllImport("dwmapi.dll")]
        static extern int DwmSetWindowAttribute(IntPtr hwnd, int attr, ref int value, int size);

        /// <summary>
        /// DPI scale factor fixed at construction and never below 1; at 144 DPI it is 1.5. Every
        /// pixel size in the form is a 96-DPI value multiplied by it.
        /// </summary>
        readonly float S;
        float TitleH { get { return 44 * S; } }
        float BarH { get { return 64 * S; } }

        /// <summary>
        /// Null until the first scan finishes; the export and copy actions return early while it is
        /// null.
        /// </summary>
        Report report;
        bool laptopMode;
        bool loading;
        /// <summary>
        /// Holds a localization key, not display text; PaintLoading passes it through Loc.T.
        /// </summary>
        string stepText = "st_prep";
        int stepPct;
        /// <summary>
        /// Loading-animation clock, advanced by 0.016 per tick only while loading.
        /// </summary>
        float anim;
        /// <summary>
        /// Cached rendering of the whole report at the current client width; it is blitted at the
        /// scroll offset instead of being re-rendered on every paint.
        /// </summary>
        Bitmap page;
        /// <summary>
        /// Hit rectangles in client coordinates, cleared and refilled on every paint, so HitTest
        /// always matches the last painted layout.
        /// </summary>
        readonly Dictionary<string, RectangleF> hits = new Dictionary<string, RectangleF>();
        /// <summary>
        /// Animation timer for scroll easing, the loading spinner and toast expiry; Tick stops it
        /// once nothing is moving.
        /// </summary>
        readonly Timer timer = new Timer { Interval = 16 };

        /// <summary>
        /// Debounces resizing: each width change restarts this timer, so the expensive page rebuild
        /// runs only after 150 ms without further changes.
        /// </summary>
        readonly Timer relayout = new Timer { Interval = 150 };
        /// <summary>
        /// Client width the current page was rendered for; OnResize compares against it so that
        /// height-only resizes skip the rebuild.
        /// </summary>
        int lastWidth;

        /// <summary>
        /// Fires every second but invalidates only when the second has changed and the live clocks
        /// are in view.
        /// </summary>
        readonly Timer clockTimer = new Timer { Interval = 1000 };
        int lastSecond = -1;

        readonly BenchState bench = new BenchState();
        /// <summary>
        /// Hit rectangles of the live benchmark card, in page coordinates rather than client
        /// coordinates; HitTest converts mouse points before checking them.
        /// </summary>
        readonly Dictionary<string, RectangleF> benchHits = new Dictionary<string, RectangleF>();
        /// <summary>
        /// Position of the benchmark card inside the page bitmap, reported by RenderPage through
        /// its out parameter.
        /// </summary>
        RectangleF benchRect;
        /// <summary>
        /// Repaints five times a second while a benchmark or stress test runs, so progress shows
        /// without any worker-side repaint.
        /// </summary>
        readonly Timer benchTimer = new Timer { Interval = 200 };
        /// <summary>
        /// Renderer kept at the page width for drawing the benchmark card live; it is replaced on
        /// every page rebuild.
        /// </summary>
        Renderer liveRenderer;
        /// <summary>
        /// Set when the form starts closing and read from worker threads through the cancellation
        /// lambdas; volatile so those threads see the change without locking.
        /// </summary>
        volatile bool closing;

        public MainForm() {
            Text = Loc.T("app_name");
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            BackColor = Theme.BgTop;
            DoubleBuffered = true;
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            KeyPreview = true;
            try { Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath); } catch { }

            // DPI below 96 clamps to a scale of 1, so layout never shrinks below its base size.
            using (var g = CreateGraphics()) S = Math.Max(1, g.DpiX / 96f);
            var wa = Screen.PrimaryScreen.WorkingArea;
            // Prefers 1120x920 logical pixels but leaves a 24*S margin inside the work area.
            // Example at S=1 on a 1366x728 work area: w=1120 and h=min(920,704)=704, and the
            // window is centered.
            int w = (int)Math.Min(1120 * S, wa.Width - 24 * S);
            int h = (int)Math.Min(920 * S, wa.Height - 24 * S);
            MinimumSize = new Size((int)(640 * S), (int)(520 * S));
            Bounds = new Rectangle(wa.X + (wa.Width - w) / 2, wa.Y + (wa.Height - h) / 2, w, h);

            timer.Tick += (s, e) => Tick();
            // The one-shot relayout stops itself before rebuilding, so a single pause in resizing
            // causes a single rebuild.
            relayout.Tick += (s, e) => { relayout.Stop(); RebuildPage(); };
            clockTimer.Tick += (s, e) => {
                // The 260*S threshold matches the one OnPaint uses before drawing the clocks;
                // repaints are skipped once the clocks have scrolled out of view.
                if (page != null && !loading && scroll < 260 * S && DateTime.Now.Second != lastSecond) Invalidate();
            };
            clockTimer.Start();
            benchTimer.Tick += (s, e) => {
                if (bench.Busy || bench.CpuStress || bench.GpuStress) Invalidate();
            };
            benchTimer.Start();
        }

        protected override CreateParams CreateParams {
            get {
                var p = base.CreateParams;
                p.ClassStyle |= 0x00020000;    // CS_DROPSHADOW
                p.Style |= 0x00080000 | 0x00020000; // system menu, minimize box
                return p;
            }
        }

        /// <summary>
        /// Both DWM calls are wrapped in empty catches, so a system without these attributes still
        /// shows the window.
        /// </summary>
        protected override void OnHandleCreated(EventArgs e) {
            base.OnHandleCreated(e);
            try { int pref = 2; DwmSetWindowAttribute(Handle, 33, ref pref, 4); } catch { }   // accents to all edges
            try { int dark = 1; DwmSetWindowAttribute(Handle, 20, ref dark, 4); } catch { }    // dark caption
        }

        protected override void OnShown(EventArgs e) {
            base.OnShown(e);
            // The scan starts only once the window is visible, so the loading animation is on
            // screen while data is collected.
            StartScan();
        }

        void StartScan() {
            // Repeated refresh requests during a scan are ignored; loading is reset only on the UI
            // thread when results arrive.
            if (loading) return;
            loading = true; stepText = "st_prep"; stepPct = 0;
            BuildViewBg();
            timer.Start();
            Invalidate();
            // The worker never touches form state directly. Progress and the final report go
            // through BeginInvoke, and each BeginInvoke sits in an empty catch so that a closed
            // form does not crash the worker.
            var t = new Thread(() => {
                Report r = null;
                try {
                    r = Collector.Collect((name, pct) => {
                        try { BeginInvoke(new Action(() => { stepText = name; stepPct = pct; })); } catch { }
                    });
                } catch (Exception ex) {
                    // A failed scan still yields a Report, holding a single Bad issue, so the UI
                    // leaves the loading state and displays the error instead of spinning forever.
                    r = new Report();
                    r.Issues.Add(new Issue { Text = Loc.K("scan_error", ex.Message), Level = Level.Bad });
                }
                try {
                    BeginInvoke(new Action(() => {
                        report = r;
                        // A laptop report switches to laptop mode; otherwise the mode the user
                        // chose stays.
                        if (report.IsLaptop) laptopMode = true;
                        // The page is rebuilt before loading is cleared, so the next paint already
                        // has a page for the new report.
                        RebuildPage();
                        loading = false;
                        scroll = scrollTarget = 0;
                        Invalidate();
                    }));
                } catch { }
            }) { IsBackground = true };
            // MTA is set before Start, because the apartment state cannot be changed once the
            // thread runs.
            t.SetApartmentState(ApartmentState.MTA);
            t.Start();
        }

        /// <summary>
        /// Renders the report into a new bitmap at the current width, replaces the live renderer to
        /// match that width, and disposes the old bitmap only after the new one is assigned, so
        /// paint never sees a disposed page.
        /// </summary>
        void RebuildPage() {
            if (report == null) return;
            var old = page;
            page = Renderer.RenderPage(report, laptopMode, Math.Max(1, ClientSize.Width), S,
                null, bench, false, out benchRect);
            if (liveRenderer != null) liveRenderer.Dispose();
            liveRenderer = new Renderer(Math.Max(1, ClientSize.Width), S);
            lastWidth = ClientSize.Width;
            if (old != null) old.Dispose();
            // A new page may be shorter than the old one, so the scroll position is clamped to the
            // new MaxScroll.
            ClampScroll();
            Invalidate();
        }

        /// <summary>
        /// Paints the starfield backdrop for the loading screen into a premultiplied bitmap sized
        /// to the client area; the fixed seed makes every rebuild look the same.
        /// </summary>
        void BuildViewBg() {
            var old = viewBg;
            viewBg = new Bitmap(Math.Max(1, ClientSize.Width), Math.Max(1, ClientSize.Height), PixelFormat.Format32bppPArgb);
            using (var g = Graphics.FromImage(viewBg)) {
                Theme.Quality(g);
                Space.Paint(g, viewBg.Width, viewBg.Height, S, 1977);
            }
            if (old != null) old.Dispose();
        }

        float ViewTop { get { return TitleH; } }
        /// <summary>
        /// Visible page area between the two bars. Example at S=1 with a 900 px tall client: 900 -
        /// 44 - 64 = 792.
        /// </summary>
        float ViewH { get { return ClientSize.Height - TitleH - BarH; } }
        /// <summary>
        /// Example: a 3000 px tall page with ViewH 792 gives 2208; a page shorter than the view
        /// gives 0, which disables scrolling and the scrollbar.
        /// </summary>
        float MaxScroll { get { return page != null ? Math.Max(0, page.Height - ViewH) : 0; } }

        void ClampScroll() {
            scrollTarget = Math.Max(0, Math.Min(MaxScroll, scrollTarget));
            scroll = Math.Max(0, Math.Min(MaxScroll, scroll));
        }

        /// <summary>
        /// Each 16 ms tick moves scroll 22% of the remaining distance to scrollTarget, snapping
        /// when within half a pixel. Example: from 0 toward 100 it goes 22, then 39.2, and so on.
        /// Invalidate runs even on the last tick, so the snapped position gets drawn before the
        /// timer stops.
        /// </summary>
        void Tick() {
            bool keep = false;
            if (loading) { anim += 0.016f; keep = true; }
            if (Math.Abs(scroll - scrollTarget) > 0.5f) { scroll += (scrollTarget - scroll) * 0.22f; keep = true; }
            else scroll = scrollTarget;
            // Keeps ticking while a toast is shown, so the toast disappears on the first tick
            // after its four seconds are up.
            if (toast != null) { if (DateTime.Now > toastUntil) toast = null; keep = true; }
            Invalidate();
            if (!keep) timer.Stop();
        }

        /// <summary>
        /// Restarts the animation timer only if it is stopped; every scroll or toast request goes
        /// through here.
        /// </summary>
        void Kick() { if (!timer.Enabled) timer.Start(); }

        void ScrollBy(float dy) {
            scrollTarget = Math.Max(0, Math.Min(MaxScroll, scrollTarget + dy));
            Kick();
        }

        /// <summary>
        /// Left empty because OnPaint covers every pixel, which avoids the flicker of an erase
        /// before each paint.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e) { }

        /// <summary>
        /// scroll is the drawn offset and scrollTarget the eased-toward goal; both stay within
        /// 0..MaxScroll.
        /// </summary>
        float scroll, scrollTarget;
        Bitmap viewBg;
        /// <summary>
        /// hover and pressed hold hit-rectangle names; null means nothing.
        /// </summary>
        string hover, pressed;
        bool dragThumb;
        /// <summary>
        /// Mouse Y and scroll offset captured when a thumb drag starts; OnMouseMove computes the
        /// new offset relative to them.
        /// </summary>
        float dragStartY, dragStartScroll;

        protected override void OnPaint(PaintEventArgs e) {
            var g = e.Graphics;
            Theme.Quality(g);
            // Nearest-neighbor sampling with a half-pixel offset keeps the 1:1 page blit sharp;
            // vector drawing afterwards switches back to high-quality modes.
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
            g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.Half;
            hits.Clear();
            int W = ClientSize.Width, H = ClientSize.Height;

            if (loading || page == null) {
                // Rebuilds the backdrop whenever the client size no longer matches, for example
                // after resizing during a scan.
                if (viewBg == null || viewBg.Width != W || viewBg.Height != H) BuildViewBg();
                g.DrawImageUnscaled(viewBg, 0, 0);
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                PaintLoading(g, W, H);
            } else {
                using (var bg = new SolidBrush(Theme.BgBottom)) g.FillRectangle(bg, 0, 0, W, H);
                // The source strip starts at the rounded scroll offset, and its height is capped
                // by what remains of the page below that offset. The strip is drawn at TitleH, and
                // the bars painted later cover whatever reaches under them.
                var src = new Rectangle(0, (int)Math.Round(scroll), Math.Min(page.Width, W),
                    (int)Math.Min(page.Height - Math.Round(scroll), Math.Ceiling(ViewH + TitleH + BarH)));
                g.SetClip(new RectangleF(0, 0, W, H));
                g.DrawImage(page, new Rectangle(0, (int)TitleH, src.Width, src.Height), src, GraphicsUnit.Pixel);
                g.ResetClip();
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;

                // live clocks, drawn over the cached page
                if (scroll < 260 * S) {
                    var state = g.Save();
                    g.SetClip(new RectangleF(0, TitleH, W, H - TitleH - BarH));
                    g.TranslateTransform(0, TitleH - (float)Math.Round(scroll));
                    var now = DateTime.Now;
                    // Recording the drawn second lets clockTimer skip repaints until the next
                    // second begins.
                    lastSecond = now.Second;
                    Renderer.Widgets(g, page.Width, S, now);
                    g.Restore(state);
                }

                // benchmark panel, redrawn live so progress bars and results update while
                // the rest of the page stays cached
                benchHits.Clear();
                float dyC = TitleH - (float)Math.Round(scroll);
                // The card is drawn only when its rectangle, moved into client space by dyC,
                // overlaps the viewport between the bars.
                if (liveRenderer != null && benchRect.Bottom + dyC > TitleH && benchRect.Top + dyC < H - BarH) {
                    var st = g.Save();
                    g.SetClip(new RectangleF(0, TitleH, W, H - TitleH - BarH));
                    g.TranslateTransform(0, dyC);
                    liveRenderer.BenchCard(g, benchRect, bench, true, benchHits, hover, pressed, DateTime.Now);
                    g.Restore(st);
                }
                PaintScrollbar(g, W, H);
            }
            PaintTitleBar(g, W);
            PaintBottomBar(g, W, H);
            PaintToast(g, W, H);

            // The border is drawn at W-1 by H-1, so its right and bottom edges stay inside the
            // client area.
            using (var b = new LinearGradientBrush(new Rectangle(0, 0, W, H), Theme.A(Theme.Cyan, 110), Theme.A(Theme.Violet, 110), 70f))
            using (var pen = new Pen(b, 1f))
            g.DrawRectangle(pen, 0, 0, W - 1, H - 1);
        }

        /// <summary>
        /// Paints the title bar and the planet logo, then registers the close and minimize hit
        /// rectangles. These are TitleH-1 tall, so the accent line at the bottom stays visible
        /// under hover fills.
        /// </summary>
        void PaintTitleBar(Graphics g, int W) {
            var r = new RectangleF(0, 0, W, TitleH);
            using (var tb = new LinearGradientBrush(r, Color.FromArgb(250, 6, 7, 20), Color.FromArgb(225, 8, 9, 26), 90f))
                g.FillRectangle(tb, r);
            using (var ln = new LinearGradientBrush(new RectangleF(0, TitleH - 1, W, 1), Theme.A(Theme.Cyan, 120), Theme.A(Theme.Pink, 60), 0f))
                g.FillRectangle(ln, 0, TitleH - 1, W, 1);

            float cx = 22 * S, cy = TitleH / 2f;
            using (var pb = new SolidBrush(Theme.Violet)) g.FillEllipse(pb, cx - 6 * S, cy - 6 * S, 12 * S, 12 * S);
            using (var hl = new SolidBrush(Color.FromArgb(120, 230, 220, 255))) g.FillEllipse(hl, cx - 4 * S, cy - 5 * S, 5 * S, 5 * S);
            var gs = g.Save();
            g.TranslateTransform(cx, cy);
            g.RotateTransform(-20);
            using (var pen = new Pen(Theme.Cyan, 1.5f * S)) g.DrawEllipse(pen, -11 * S, -3.5f * S, 22 * S, 7 * S);
            g.Restore(gs);

            using (var f = Theme.F(Theme.Brand, 13 * S))
            using (var b = new SolidBrush(Theme.Text))
                g.DrawString(Loc.T("app_title"), f, b, 40 * S, (TitleH - f.GetHeight(g)) / 2f + 1 * S, StringFormat.GenericTypographic);

            float bw = 44 * S;
            var rc = new RectangleF(W - bw, 0, bw, TitleH - 1);
            var rm = new RectangleF(W - bw * 2, 0, bw, TitleH - 1);
            hits["close"] = rc; hits["min"] = rm;
            if (hover == "close") using (var b = new SolidBrush(Color.FromArgb(200, 232, 17, 35))) g.FillRectangle(b, rc);
            if (hover == "min") using (var b = new SolidBrush(Color.FromArgb(40, 255, 255, 255))) g.FillRectangle(b, rm);

            using (var pen = new Pen(Theme.Text, 1.3f * S)) {
                float m = 5 * S, x, y;
                x = rc.X + rc.Width / 2f; y = rc.Y + rc.Height / 2f;
                g.DrawLine(pen, x - m, y - m, x + m, y + m); g.DrawLine(pen, x - m, y + m, x + m, y - m);
                x = rm.X + rm.Width / 2f; y = rm.Y + rm.Height / 2f;
                g.DrawLine(pen, x - m, y, x + m, y);
            }
        }

        /// <summary>
        /// Lays out the bottom bar from left to right: the PC/laptop segmented switch, then the
        /// language selector, then four right-aligned action pills whose widths adapt to the space
        /// left. Every interactive part is registered in hits as it is drawn.
        /// </summary>
        void PaintBottomBar(Graphics g, int W, int H) {
            var r = new RectangleF(0, H - BarH, W, BarH);
            using (var bb = new LinearGradientBrush(r, Color.FromArgb(225, 8, 9, 26), Color.FromArgb(252, 5, 6, 18), 90f))
                g.FillRectangle(bb, r);
            using (var ln = new LinearGradientBrush(new RectangleF(0, r.Y, W, 1), Theme.A(Theme.Violet, 100), Theme.A(Theme.Cyan, 120), 0f))
                g.FillRectangle(ln, 0, r.Y, W, 1);

            float px = 12 * S, ph = 38 * S, py = r.Y + (BarH - ph) / 2f;

            using (var f = Theme.F(Theme.Body, 11.5f * S, bold: true))
            using (var fl = Theme.F(Theme.Latin, 11.5f * S, bold: true))
            using (var fu = Theme.F(Theme.Cjk, 11.5f * S, bold: true)) {
                // Both halves share one width: the larger of 82*S and the longer label plus 13*S
                // of icon and 34*S of padding, so the switch does not change size when its
                // selection moves.
                float pw = 82 * S;
                foreach (string k in new[] { "mode_pc", "mode_laptop" })
                    pw = Math.Max(pw, g.MeasureString(Loc.T(k), f, PointF.Empty, StringFormat.GenericTypographic).Width + 13 * S + 34 * S);
                var seg = new RectangleF(px, py, pw * 2, ph);
                using (var path = Theme.Round(seg, ph / 2f)) {
                    using (var bg = new SolidBrush(Color.FromArgb(160, 20, 22, 56))) g.FillPath(bg, path);
                    using (var pen = new Pen(Theme.A(Theme.Cyan, 90), 1f * S)) g.DrawPath(pen, path);
                }
                var seg1 = new RectangleF(seg.X, seg.Y, pw, ph);
                var seg2 = new RectangleF(seg.X + pw, seg.Y, pw, ph);
                hits["mode_pc"] = seg1; hits["mode_laptop"] = seg2;
                // The highlight pill is inset 3*S inside whichever half is active.
                var hi = RectangleF.Inflate(laptopMode ? seg2 : seg1, -3 * S, -3 * S);
                using (var path = Theme.Round(hi, hi.Height / 2f))
                using (var br = new LinearGradientBrush(hi, Theme.A(Theme.Cyan, 230), Theme.A(Theme.Violet, 230), 0f)) g.FillPath(br, path);
                SegLabel(g, Loc.T("mode_pc"), "desktop", seg1, f, !laptopMode);
                SegLabel(g, Loc.T("mode_laptop"), "laptop", seg2, f, laptopMode);

                // language selector -- one segment per language when there is room, a
                // single cycling segment otherwise
                float lx = seg.Right + 12 * S;
                // The full selector is 5*44*S + 54*S = 274*S wide, shown only on windows at least
                // 860*S wide.
                if (W >= 860 * S) {
                    float wOther = 44 * S, wZh = 54 * S;
                    float wTot = wOther * 5 + wZh;
                    using (var path = Theme.Round(new RectangleF(lx, py, wTot, ph), ph / 2f)) {
                        using (var bg = new SolidBrush(Color.FromArgb(160, 20, 22, 56))) g.FillPath(bg, path);
                        using (var pen = new Pen(Theme.A(Theme.Violet, 110), 1f * S)) g.DrawPath(pen, path);
                    }
                    float x2 = lx;
                    for (int i = 0; i < Loc.Codes.Length; i++) {
                        // Index 5 gets a wider slot and the Cjk font below; all other indices use
                        // the Latin font and the narrower width.
                        float width = i == 5 ? wZh : wOther;
                        var sr = new RectangleF(x2, py, width, ph);
                        // The key's numeric suffix is parsed back into a language index in
                        // OnMouseUp.
                        string key = "lang_" + i;
                        hits[key] = sr;
                        bool act = Loc.Lang == i;
                        if (act || hover == key) {
                            var hi2 = RectangleF.Inflate(sr, -3 * S, -3 * S);
                            using (var path = Theme.Round(hi2, hi2.Height / 2f))
                            if (act) using (var br = new LinearGradientBrush(hi2, Theme.A(Theme.Violet, 235), Theme.A(Theme.Pink, 220), 0f)) g.FillPath(br, path);
                            else using (var bg = new SolidBrush(Color.FromArgb(40, 255, 255, 255))) g.FillPath(bg, path);
                        }
                        var ff = i == 5 ? fu : fl;
                        var sz = g.MeasureString(Loc.Labels[i], ff, PointF.Empty, StringFormat.GenericTypographic);
                        using (var br = new SolidBrush(act ? Color.White : Theme.Muted))
                            g.DrawString(Loc.Labels[i], ff, br, sr.X + (width - sz.Width) / 2f, sr.Y + (ph - ff.GetHeight(g)) / 2f + 0.5f * S, StringFormat.GenericTypographic);
                        x2 += width;
                    }
                    lx += wTot;
                } else {
                    float width = 70 * S;
                    var sr = new RectangleF(lx, py, width, ph);
                    hits["lang_cycle"] = sr;
                    using (var path = Theme.Round(sr, ph / 2f)) {
                        using (var bg = new SolidBrush(hover == "lang_cycle" ? Color.FromArgb(190, 30, 34, 86) : Color.FromArgb(160, 20, 22, 56))) g.FillPath(bg, path);
                        using (var pen = new Pen(Theme.A(Theme.Violet, 140), 1f * S)) g.DrawPath(pen, path);
                    }
                    Globe(g, new RectangleF(sr.X + 10 * S, sr.Y + (ph - 14 * S) / 2f, 14 * S, 14 * S), Theme.Cyan);
                    // The compact selector labels the current language; clicking it advances to
                    // the next one, wrapping around.
                    var ff = Loc.IsZh ? fu : fl;
                    using (var br = new SolidBrush(Theme.Text)) g.DrawString(Loc.Labels[Loc.Lang], ff, br, sr.X + 30 * S, sr.Y + (ph - ff.GetHeight(g)) / 2f + 0.5f * S, StringFormat.GenericTypographic);
                    lx += width;
                }

                // action buttons, pills
                float brx = lx + 12 * S, gap = 8 * S;
                var names = new[] { "copy", "png", "txt", "refresh" };
                var labels = new[] { Loc.T("btn_copy"), Loc.T("btn_png"), Loc.T("btn_txt"), Loc.T("btn_refresh") };
                int nb = names.Length;
                // Pills take the free width right of the language selector, capped at 165*S each
                // plus gaps.
                float avail = Math.Min(W - px - brx, 165 * S * nb + gap * (nb - 1));
                // The first pill is 1.35 times the others, so the free width minus the gaps
                // divides by nb + 0.35. Example at S=1 with avail 684: rawW = 660/4.35 ≈ 151.7, w0
                // ≈ 204.8, and 204.8 + 3*151.7 + 24 = 684.
                float rawW = (avail - gap * (nb - 1)) / (nb + 0.35f);
                float w0 = rawW * 1.35f, w1 = rawW;   // copy first and widest
                // brx is recomputed so the pill group ends px from the right edge, which makes the
                // group right-aligned.
                brx = W - px - avail;
                float cx = brx;
                for (int i = 0; i < nb; i++) {
                    float bw = i == 0 ? w0 : w1;
                    var pill = new RectangleF(cx, py, bw, ph);
                    cx += bw + gap;
                    hits[names[i]] = pill;
                    // While loading, every pill is drawn dimmed; the handlers themselves also
                    // ignore these actions during a scan.
                    bool hv = hover == names[i], pr = pressed == names[i], dis = loading;
                    using (var path = Theme.Round(pill, 12 * S)) {
                        var cb = pr ? Color.FromArgb(200, 40, 46, 110) : hv ? Color.FromArgb(190, 30, 34, 86) : Color.FromArgb(150, 18, 20, 52);
                        if (names[i] == "copy" && !loading)
                            using (var b = new LinearGradientBrush(pill, Theme.A(Theme.Cyan, pr ? 150 : hv ? 230 : 200), Theme.A(Theme.Violet, pr ? 150 : hv ? 240 : 210), 0f)) g.FillPath(b, path);
                        else using (var b = new SolidBrush(cb)) g.FillPath(b, path);
                        using (var lb = new LinearGradientBrush(pill, Theme.A(Theme.Cyan, hv ? 220 : 120), Theme.A(Theme.Pink, hv ? 180 : 90), 0f))
                        using (var pen = new Pen(lb, 1f * S)) g.DrawPath(pen, path);
                    }
                    var col = dis ? Theme.Dim : names[i] == "copy" ? Color.FromArgb(8, 10, 28) : Theme.Text;
                    float io = 13 * S;
                    var sz = g.MeasureString(labels[i], f, PointF.Empty, StringFormat.GenericTypographic);
                    // The icon is dropped when the label plus icon would not fit the button's width
                    // with 22*S of padding.
                    bool showIcon = bw > sz.Width + io + 22 * S;
                    float contentW = sz.Width + (showIcon ? io + 6 * S : 0);
                    float tx = pill.X + (pill.Width - contentW) / 2f;
                    if (showIcon) {
                        BtnIcon(g, names[i], new RectangleF(tx, pill.Y + (ph - io) / 2f, io, io), dis ? Theme.Dim : names[i] == "copy" ? Color.FromArgb(8, 10, 28) : Theme.Cyan);
                        tx += io + 6 * S;
                    }
                    using (var b = new SolidBrush(col)) g.DrawString(labels[i], f, b, tx, pill.Y + (ph - f.GetHeight(g)) / 2f + 0.5f * S, StringFormat.GenericTypographic);
                }
            }
        }

        /// <summary>
        /// Centers an icon and a label together inside a segment half; the active half uses dark
        /// text to contrast with the bright highlight.
        /// </summary>
        void SegLabel(Graphics g, string text, string icon, RectangleF r, Font f, bool active) {
            float io = 13 * S;
            var sz = g.MeasureString(text, f, PointF.Empty, StringFormat.GenericTypographic);
            float w = sz.Width + io + 5 * S, tx = r.X + (r.Width - w) / 2f;
            var col = active ? Color.FromArgb(8, 10, 28) : Theme.Muted;
            Renderer.Icon(g, icon, new RectangleF(tx, r.Y + (r.Height - io) / 2f, io, io), col);
            using (var b = new SolidBrush(col)) g.DrawString(text, f, b, tx + io + 5 * S, r.Y + (r.Height - f.GetHeight(g)) / 2f + 0.5f * S, StringFormat.GenericTypographic);
        }

        /// <summary>
        /// Draws small line icons for the action pills: refresh gets an arc with an arrowhead, copy
        /// two offset sheets, png a camera, and any other id, including txt, a lined page.
        /// </summary>
        void BtnIcon(Graphics g, string id, RectangleF r, Color c) {
            using (var pen = new Pen(c, 1.5f * S) { StartCap = LineCap.Round, EndCap = LineCap.Round, LineJoin = LineJoin.Round }) {
                if (id == "refresh") {
                    g.DrawArc(pen, r.X + 1 * S, r.Y + 1 * S, r.Width - 2 * S, r.Height - 2 * S, 40, 290);
                    float ax = r.X + r.Width * 0.86f, ay = r.Y + r.Height * 0.2f;
                    g.DrawLines(pen, new[] { new PointF(ax - 4 * S, ay - 1 * S), new PointF(ax + 0.5f * S, ay + 1 * S), new PointF(ax + 1 * S, ay - 4 * S) });
                } else if (id == "copy") {
                    using (var p = Theme.Round(new RectangleF(r.X + 4 * S, r.Y, r.Width - 4 * S, r.Height - 4 * S), 2 * S)) g.DrawPath(pen, p);
                    using (var p = Theme.Round(new RectangleF(r.X, r.Y + 4 * S, r.Width - 4 * S, r.Height - 4 * S), 2 * S)) g.DrawPath(pen, p);
                } else if (id == "png") {
                    using (var p = Theme.Round(new RectangleF(r.X, r.Y + 2.5f * S, r.Width, r.Height - 4 * S), 2.5f * S)) g.DrawPath(pen, p);
                    g.DrawEllipse(pen, r.X + r.Width / 2 - 3 * S, r.Y + r.Height / 2 - 2 * S, 6 * S, 6 * S);
                    g.DrawLine(pen, r.X + r.Width * 0.3f, r.Y + 2.5f * S, r.X + r.Width * 0.4f, r.Y + 0.5f * S);
                    g.DrawLine(pen, r.X + r.Width * 0.4f, r.Y + 0.5f * S, r.X + r.Width * 0.62f, r.Y + 0.5f * S);
                } else {
                    using (var p = Theme.Round(new RectangleF(r.X + 1.5f * S, r.Y, r.Width - 3 * S, r.Height), 2 * S)) g.DrawPath(pen, p);
                    for (int i = 0; i < 3; i++) g.DrawLine(pen, r.X + 4 * S, r.Y + (3.5f + i * 3) * S, r.Right - 4 * S, r.Y + (3.5f + i * 3) * S);
                }
            }
        }

        /// <summary>
        /// Track and thumb are drawn 4*S wide, or 6*S on hover or drag, but their hit rectangles
        /// are always 16*S wide, so the bar is easy to grab.
        /// </summary>
        void PaintScrollbar(Graphics g, int W, int H) {
            if (page == null || MaxScroll <= 0) return;
            float tx = W - 10 * S, ty = ViewTop + 8 * S, th = ViewH - 16 * S;
            // Thumb length is proportional to the visible fraction, with a 40*S minimum. Example:
            // th=776, ViewH=792, page 3000 gives 776*792/3000 ≈ 204.9.
            float bh = Math.Max(40 * S, th * ViewH / page.Height);
            // The thumb travels the track minus its own length, so scroll=0 puts it at the top and
            // scroll=MaxScroll at the bottom.
            float thumbY = ty + (th - bh) * (scroll / MaxScroll);
            bool hov = hover == "thumb" || dragThumb;
            float tw = (hov ? 6 : 4) * S;
            var track = new RectangleF(W - tw - 4 * S, ty, tw, th);
            var thumb = new RectangleF(track.X, thumbY, tw, bh);
            hits["track"] = new RectangleF(W - 16 * S, ty, 16 * S, th);
            hits["thumb"] = new RectangleF(W - 16 * S, thumbY, 16 * S, bh);
            using (var p = Theme.Round(track, tw / 2f)) using (var b = new SolidBrush(Color.FromArgb(30, 255, 255, 255))) g.FillPath(b, p);
            using (var p = Theme.Round(thumb, tw / 2f))
            using (var b = new LinearGradientBrush(thumb, Theme.A(Theme.Cyan, hov ? 255 : 190), Theme.A(Theme.Violet, hov ? 255 : 190), 90f)) g.FillPath(b, p);
        }

        void PaintLoading(Graphics g, int W, int H) {
            // Centered in the area between the bars, then raised 30*S to leave room for the text
            // underneath.
            float cx = W / 2f, cy = TitleH + (H - TitleH - BarH) / 2f - 30 * S;
            float R = 70 * S;
            using (var path = new GraphicsPath()) {
                path.AddEllipse(cx - R * 1.6f, cy - R * 1.6f, R * 3.2f, R * 3.2f);
                using (var b = new PathGradientBrush(path)) {
                    b.CenterColor = Theme.A(Theme.Violet, 90);
                    b.SurroundColors = new[] { Theme.A(Theme.Violet, 0) };
                    g.FillPath(b, path);
                }
            }
            for (int i = 0; i < 3; i++) {
                float ws = R * (0.55f + i * 0.28f);
                // Each ring turns at its own speed (120, 85 or 50 times anim), and the middle ring
                // turns in the opposite direction.
                float ang = anim * (120 - i * 35) * (i % 2 == 0 ? 1 : -1);
                using (var ring = new Pen(Color.FromArgb(40, 160, 180, 255), 1.2f * S))
                    g.DrawEllipse(ring, cx - ws, cy - ws, ws * 2, ws * 2);
                using (var b = new LinearGradientBrush(new RectangleF(cx - ws, cy - ws, ws * 2, ws * 2), i == 1 ? Theme.Pink : Theme.Cyan, Theme.Violet, ang))
                using (var arc = new Pen(b, 3f * S) { StartCap = LineCap.Round, EndCap = LineCap.Round })
                    g.DrawArc(arc, cx - ws, cy - ws, ws * 2, ws * 2, ang, 80 + i * 30);
                // Places a white dot at the leading end of the arc, whose sweep is 80 + i*30
                // degrees.
                double rad = (ang + 80 + i * 30) * Math.PI / 180;
                using (var b = new SolidBrush(Color.White))
                    g.FillEllipse(b, (float)(cx + Math.Cos(rad) * ws) - 3 * S, (float)(cy + Math.Sin(rad) * ws) - 3 * S, 6 * S, 6 * S);
            }
            using (var path = new GraphicsPath()) {
                float cr = R * 0.3f;
                path.AddEllipse(cx - cr, cy - cr, cr * 2, cr * 2);
                using (var b = new PathGradientBrush(path)) {
                    b.CenterPoint = new PointF(cx - cr * 0.3f, cy - cr * 0.35f);
                    b.CenterColor = Color.FromArgb(230, 220, 255);
                    b.SurroundColors = new[] { Color.FromArgb(70, 30, 150) };
                    g.FillPath(b, path);
                }
            }
            using (var f = Theme.FD(16 * S))
            using (var f2 = Theme.F(Theme.Body, 13 * S))
            using (var sf = new StringFormat { Alignment = StringAlignment.Center }) {
                float ty = cy + R + 34 * S;
                using (var b = new SolidBrush(Theme.Text)) g.DrawString(Loc.T("scanning"), f, b, new RectangleF(0, ty, W, 30 * S), sf);
                // Shows one to three dots; anim*3 gains 1 every 0.333 anim units, about 21 ticks,
                // so the pattern cycles roughly once per second.
                string dots = new string('.', 1 + (int)(anim * 3) % 3);
                using (var b = new SolidBrush(Theme.Cyan)) g.DrawString(Loc.T(stepText) + dots, f2, b, new RectangleF(0, ty + 30 * S, W, 24 * S), sf);
                float bw = Math.Min(260 * S, W - 80 * S);
                var br = new RectangleF(cx - bw / 2, ty + 64 * S, bw, 5 * S);
                using (var path = Theme.Round(br, br.Height / 2f)) {
                    using (var b = new SolidBrush(Color.FromArgb(40, 255, 255, 255))) g.FillPath(b, path);
                }
                // The fill is stepPct percent of the bar, but never narrower than the bar is tall,
                // so the rounded cap is visible at 0%. Example: 50% of 260*S fills 130*S.
                using (var path = Theme.Round(new RectangleF(br.X, br.Y, Math.Max(br.Height, bw * stepPct / 100), br.Height), br.Height / 2f))
                using (var b = new LinearGradientBrush(br, Theme.Cyan, Theme.Pink, 0f)) g.FillPath(b, path);
            }
        }

        void PaintToast(Graphics g, int W, int H) {
            if (toast == null) return;
            using (var f = Theme.F(Theme.Body, 12.5f * S, bold: true)) {
                // Measures with a maximum width of W-60*S, so long messages wrap; the box is
                // centered and sits above the bottom bar.
                var sz = g.MeasureString(toast, f, (int)(W - 60 * S));
                var r = new RectangleF((W - sz.Width) / 2 - 16 * S, H - BarH - sz.Height - 34 * S, sz.Width + 32 * S, sz.Height + 18 * S);
                using (var path = Theme.Round(r, 14 * S)) {
                    using (var b = new SolidBrush(Color.FromArgb(235, 16, 20, 50))) g.FillPath(b, path);
                    using (var pen = new Pen(Theme.A(Theme.Mint, 200), 1.2f * S)) g.DrawPath(pen, path);
                }
                using (var b = new SolidBrush(Theme.Text)) g.DrawString(toast, f, b, new RectangleF(r.X + 16 * S, r.Y + 9 * S, sz.Width + 2, sz.Height + 2));
            }
        }

        string toast;
        DateTime toastUntil;
        /// <summary>
        /// Replaces any toast already shown and starts the timer, which removes it four seconds
        /// later.
        /// </summary>
        void Toast(string text) { toast = text; toastUntil = DateTime.Now.AddSeconds(4); Kick(); }

        /// <summary>
        /// Checks ordinary controls first, then the thumb before the track because the thumb lies
        /// on top of it. Benchmark buttons are checked last, and only for points between the bars,
        /// after converting to page coordinates by removing TitleH and adding the rounded scroll
        /// offset.
        /// </summary>
        string HitTest(Point p) {
            foreach (var kv in hits)
                if (kv.Key != "thumb" && kv.Key != "track" && kv.Value.Contains(p)) return kv.Key;
            foreach (string k in new[] { "thumb", "track" }) {
                RectangleF rr;
                if (hits.TryGetValue(k, out rr) && rr.Contains(p)) return k;
            }
            if (p.Y > TitleH && p.Y < ClientSize.Height - BarH) {
                var pp = new PointF(p.X, p.Y - TitleH + (float)Math.Round(scroll));
                foreach (var kv in benchHits) if (kv.Value.Contains(pp)) return kv.Key;
            }
            return null;
        }

        protected override void OnMouseMove(MouseEventArgs e) {
            base.OnMouseMove(e);
            // While dragging, the new offset is computed from the total mouse travel since the
            // press, not from the previous move.
            if (dragThumb && page != null) {
                float tth = ViewH - 16 * S, bh = Math.Max(40 * S, tth * ViewH / page.Height);
                // Converts mouse pixels on the track into content pixels. Example: MaxScroll 2208
                // over 776 - 204.9 ≈ 571 px of thumb travel gives about 3.87; the Max(1, ...)
                // guards against dividing by zero.
                float ratio = MaxScroll / Math.Max(1, tth - bh);
                scroll = scrollTarget = Math.Max(0, Math.Min(MaxScroll, dragStartScroll + (e.Y - dragStartY) * ratio));
                Invalidate();
                return;
            }
            string h = HitTest(e.Location);
            // Scrollbar parts keep the default cursor; every other hit shows the hand.
            Cursor = h != null && h != "track" && h != "thumb" ? Cursors.Hand : Cursors.Default;
            if (h != hover) { hover = h; Invalidate(); }
        }
        protected override void OnMouseLeave(EventArgs e) { base.OnMouseLeave(e); if (hover != null) { hover = null; Invalidate(); } }

        protected override void OnMouseDown(MouseEventArgs e) {
            base.OnMouseDown(e);
            if (e.Button != MouseButtons.Left) return;
            string h = HitTest(e.Location);
            // Capture keeps the mouse messages coming to the form while the pointer is dragged
            // outside it.
            if (h == "thumb") { dragThumb = true; dragStartY = e.Y; dragStartScroll = scroll; Capture = true; return; }
            if (h == "track") {
                RectangleF th;
                // Clicking the track above the thumb pages up and below it pages down, by 90% of
                // the view.
                if (hits.TryGetValue("thumb", out th)) ScrollBy(e.Y < th.Y ? -ViewH * 0.9f : ViewH * 0.9f);
                return;
            }
            pressed = h; Invalidate();
        }

        /// <summary>
        /// Ending a drag consumes the release. Otherwise an action runs only if the release lands
        /// on the same hit name as the press, so dragging off a button cancels it.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e) {
            base.OnMouseUp(e);
            if (dragThumb) { dragThumb = false; Capture = false; Invalidate(); return; }
            string h = HitTest(e.Location), was = pressed;
            pressed = null; Invalidate();
            if (h == null || h != was) return;
            switch (h) {
                case "close": Close(); break;
                case "min": WindowState = FormWindowState.Minimized; break;
                case "mode_pc": SetMode(false); break;
                case "mode_laptop": SetMode(true); break;
                // Rescanning is blocked while a benchmark or stress test runs.
                case "refresh": if (!loading && !BenchActive) StartScan(); break;
                case "bench_all": RunBench("cpu1", "cpun", "ram", "memtest", "disk", "gpu"); break;
                case "stress_cpu": ToggleCpuStress(); break;
                case "stress_gpu": ToggleGpuStress(); break;
                case "png": SavePng(); break;
                case "txt": SaveTxt(); break;
                case "copy": CopyAll(); break;
                case "lang_cycle": SetLanguage((Loc.Lang + 1) % Loc.Codes.Length); break;
                default:
                    // Any other bench_ key runs the single benchmark named by its suffix; for
                    // example bench_disk becomes disk. bench_all never reaches this branch because
                    // its own case matches first.
                    if (h.StartsWith("bench_")) {
                        RunBench(h.Substring(6));
                    } else if (h.StartsWith("lang_")) {
                        int li;
                        if (int.TryParse(h.Substring(5), out li)) SetLanguage(li);
                    }
                    break;
            }
        }

        /// <summary>
        /// Selecting the current language does nothing. Otherwise the choice is saved, fonts are
        /// switched, the window title is updated, and the page is rebuilt, because its text is
        /// baked into the bitmap.
        /// </summary>
        void SetLanguage(int lang) {
            if (lang == Loc.Lang) return;
            Loc.Set(lang);
            Loc.Save();
            Theme.ApplyLanguage();
            Text = Loc.T("app_name");
            if (!loading) RebuildPage();
            Invalidate();
        }

        void Globe(Graphics g, RectangleF r, Color c) {
            using (var pen = new Pen(c, 1.3f * S)) {
                g.DrawEllipse(pen, r);
                g.DrawEllipse(pen, r.X + r.Width * 0.28f, r.Y, r.Width * 0.44f, r.Height);
                g.DrawLine(pen, r.X, r.Y + r.Height / 2f, r.Right, r.Y + r.Height / 2f);
            }
        }

        /// <summary>
        /// Changes only the display mode of the existing report; the rebuild is skipped during a
        /// scan because the scan's completion rebuilds anyway.
        /// </summary>
        void SetMode(bool laptop) {
            if (laptopMode == laptop) return;
            laptopMode = laptop;
            if (!loading) RebuildPage();
            Invalidate();
        }

        protected override void OnMouseWheel(MouseEventArgs e) {
            base.OnMouseWheel(e);
            // One wheel notch (Delta 120) scrolls up by 90*S; a negative delta scrolls down.
            ScrollBy(-e.Delta / 120f * 90 * S);
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData) {
            switch (keyData) {
                case Keys.Down: ScrollBy(50 * S); return true;
                case Keys.Up: ScrollBy(-50 * S); return true;
                case Keys.Space:
                case Keys.PageDown: ScrollBy(ViewH * 0.9f); return true;
                case Keys.PageUp: ScrollBy(-ViewH * 0.9f); return true;
                // The huge offsets are clamped by ScrollBy to 0 or MaxScroll, which jumps to the
                // top or the bottom.
                case Keys.Home: ScrollBy(-1e7f); return true;
                case Keys.End: ScrollBy(1e7f); return true;
                case Keys.F5: if (!loading && !BenchActive) StartScan(); return true;
                case Keys.Control | Keys.S: SavePng(); return true;
                case Keys.Control | Keys.C: CopyAll(); return true;
                case Keys.Escape: Close(); return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Minimized windows report a tiny client area, so returning early avoids clamping the
        /// scroll to it and triggering a relayout.
        /// </summary>
        protected override void OnResize(EventArgs e) {
            base.OnResize(e);
            if (WindowState == FormWindowState.Minimized) return;
            // Only a width change needs a new page, because the page is rendered at the client
            // width; the debounce timer is restarted on each change.
            if (page != null && ClientSize.Width != lastWidth) { relayout.Stop(); relayout.Start(); }
            ClampScroll();
            Invalidate();
        }

        protected override void WndProc(ref Message m) {
            if (m.Msg == 0x00A3) return; // WM_NCLBUTTONDBLCLK, no maximize
            if (m.Msg == 0x0084) { // WM_NCHITTEST, edge grips
                // The screen point is packed in LParam as two signed 16-bit halves; casting to
                // short keeps negative coordinates on monitors left of or above the primary one.
                var p = PointToClient(new Point((short)(long)m.LParam, (short)((long)m.LParam >> 16)));
                // A 6*S band inside each edge acts as a resize grip; corners are checked before
                // edges so the diagonal grips win where two bands meet.
                int bd = (int)(6f * S);
                bool l = p.X < bd, r = p.X >= ClientSize.Width - bd, t = p.Y < bd, b = p.Y >= ClientSize.Height - bd;
                if (t && l) { m.Result = (IntPtr)13; return; }
                if (t && r) { m.Result = (IntPtr)14; return; }
                if (b && l) { m.Result = (IntPtr)16; return; }
                if (b && r) { m.Result = (IntPtr)17; return; }
                if (l) { m.Result = (IntPtr)10; return; }
                if (r) { m.Result = (IntPtr)11; return; }
                if (t) { m.Result = (IntPtr)12; return; }
                if (b) { m.Result = (IntPtr)15; return; }
                // Empty title-bar space drags the window, but points over the close or minimize
                // buttons stay with the client so clicks reach them.
                if (p.Y < TitleH && HitTest(p) == null) { m.Result = (IntPtr)2; return; } // HTCAPTION
                m.Result = (IntPtr)1;
                return;
            }
            base.WndProc(ref m);
        }

        /// <summary>
        /// Saves to the desktop, or to the Personal folder if the desktop path is empty or missing.
        /// The time uses hyphens instead of colons, which are not allowed in file names.
        /// </summary>
        string ExportPath(string ext) {
            string dir = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir))
                dir = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            string name = Loc.T("snapshot_file") + " — " + SafeName(report.PcName) + " — " + report.Time.ToString("yyyy-MM-dd HH-mm") + ext;
            return Path.Combine(dir, name);
        }

        /// <summary>
        /// Replaces every character that is not allowed in file names with an underscore, since the
        /// PC name comes straight from the report.
        /// </summary>
        static string SafeName(string s) {
            foreach (char ch in Path.GetInvalidFileNameChars()) s = s.Replace(ch, '_');
            return s;
        }

        void SavePng() {
            if (report == null || loading) return;
            try {
                Cursor = Cursors.WaitCursor;
                float ss = Math.Max(S, 2f); // fixed supersample so the PNG looks the same at any DPI
                RectangleF b;
                // Converts the client width to logical pixels and renders at ss. Example: a 1500
                // px client at S=1.5 is 1000 logical pixels, so the PNG is 2000 px wide at ss=2.
                int w = (int)(ClientSize.Width / S * ss);
                // Unlike the on-screen page, the export gets a fixed time, and its bench rectangle
                // output is discarded.
                using (var img = Renderer.RenderPage(report, laptopMode, w, ss, DateTime.Now, bench, true, out b)) {
                    string path = ExportPath(".png");
                    img.Save(path, ImageFormat.Png);
                    Reveal(path);
                }
                Toast(Loc.T("toast_png"));
            } catch (Exception ex) {
                Toast(Loc.T("toast_err", ex.Message));
            } finally {
                Cursor = Cursors.Default;
            }
        }

        void SaveTxt() {
            if (report == null || loading) return;
            try {
                string path = ExportPath(".txt");
                string text = report.Localized().ToText(laptopMode, bench);
                // The UTF-8 encoder is constructed to write a byte order mark.
                File.WriteAllText(path, text, new System.Text.UTF8Encoding(true));
                Reveal(path);
                Toast(Loc.T("toast_txt"));
            } catch (Exception ex) {
                Toast(Loc.T("toast_err", ex.Message));
            }
        }

        void CopyAll() {
            if (report == null || loading) return;
            try {
                Clipboard.SetText(report.Localized().ToListing(laptopMode, bench));
                Toast(Loc.T("toast_copy"));
            } catch (Exception ex) {
                Toast(Loc.T("toast_err", ex.Message));
            }
        }

        /// <summary>
        /// Opens Explorer with the new file selected; any failure is ignored, since the file is
        /// already written.
        /// </summary>
        static void Reveal(string path) {
            try { System.Diagnostics.Process.Start("explorer.exe", "/select,\"" + path + "\""); } catch { }
        }

        bool BenchActive { get { return bench.Busy || bench.CpuStress || bench.GpuStress; } }

        /// <summary>
        /// Refuses to start while scanning or while anything else is running. The listed items are
        /// cleared on the UI thread first, so the card shows them as pending before the worker
        /// begins.
        /// </summary>
        void RunBench(params string[] keys) {
            if (loading || BenchActive) return;
            bench.Busy = true;
            foreach (string k in keys) {
                var it = bench[k];
                it.Result = null; it.Failed = false; it.Progress = -1; it.Level = Level.None;
            }
            Invalidate();
            // Runs the benchmarks one after another on a single background thread. Each receives a
            // lambda that reports closing, and the loop stops before the next item once the form
            // closes.
            var t = new Thread(() => {
                foreach (string k in keys) {
                    if (closing) break;
                    var it = bench[k];
                    it.Progress = 0; it.Running = true;
                    try {
                        switch (k) {
                            case "cpu1": Bench.RunCpu1(it, () => closing); break;
                            case "cpun": Bench.RunCpuN(it, () => closing); break;
                            case "ram": Bench.RunRam(it, () => closing); break;
                            case "memtest": Bench.RunMemTest(it, () => closing); break;
                            case "disk": Bench.RunDisk(it, () => closing); break;
                            case "gpu": Bench.RunGpu(it, () => closing); break;
                        }
                    } catch {
                        it.Failed = true; it.Result = Loc.K("b_error");
                    } finally {
                        it.Running = false; it.Progress = -1;
                    }
                    Thread.Sleep(300); // brief cool-down between benchmarks
                }
                // Busy is cleared on the worker thread. The final repaint is marshalled through
                // BeginInvoke, and the catch absorbs the failure if the form is already gone.
                bench.Busy = false;
                try { BeginInvoke(new Action(Invalidate)); } catch { }
            }) { IsBackground = true, Priority = ThreadPriority.AboveNormal };
            t.Start();
        }

        /// <summary>
        /// A second click stops the test by clearing the flag. Starting requires no scan, no
        /// benchmark and no GPU stress; the callback passed to Bench marshals repaints to the UI
        /// thread.
        /// </summary>
        void ToggleCpuStress() {
            if (bench.CpuStress) { bench.CpuStress = false; Invalidate(); return; }
            if (loading || bench.Busy || bench.GpuStress) return;
            bench.CpuStressStart = DateTime.Now;
            bench.CpuStress = true;
            Bench.StartCpuStress(bench, () => { try { BeginInvoke(new Action(Invalidate)); } catch { } });
            Invalidate();
        }

        void ToggleGpuStress() {
            if (bench.GpuStress) { bench.GpuStress = false; Invalidate(); return; }
            if (loading || bench.Busy || bench.CpuStress) return;
            bench.GpuStressStart = DateTime.Now;
            // The -1 frame rate marks that no measurement exists yet for this run.
            bench.GpuStressFps = -1;
            bench.GpuStress = true;
            Bench.StartGpuStress(bench, () => { try { BeginInvoke(new Action(Invalidate)); } catch { } });
            Invalidate();
        }

        /// <summary>
        /// Signals workers and clears both stress flags before the base handler runs, so background
        /// loops see the shutdown as early as possible.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e) {
            closing = true;
            bench.CpuStress = false;
            bench.GpuStress = false;
            base.OnFormClosing(e);
        }

        /// <summary>
        /// Stops the timers before disposing the bitmaps and the renderer, so no tick can paint
        /// with a disposed image.
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e) {
            benchTimer.Stop();
            if (liveRenderer != null) liveRenderer.Dispose();
            timer.Stop(); clockTimer.Stop();
            if (page != null) page.Dispose();
            if (viewBg != null) viewBg.Dispose();
            base.OnFormClosed(e);
        }
    }
}
