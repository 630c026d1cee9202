using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace AtlasNebula
{
    /// <summary>
    /// One benchmark of the card. Name and Result are Loc markers; Progress runs from 0 to 1 while
    /// the test runs and is -1 when it is idle.
    /// </summary>
    internal sealed class BenchItem
    {
        public string Key, Name;
        public volatile string Result;
        public Level Level;
        public volatile bool Failed, Running;
        public double Progress = -1;
    }

    /// <summary>
    /// The benchmarks and the stress flags that the card, the form's worker threads and the test
    /// threads share. The flags are volatile, because they are set on one thread and polled on
    /// another.
    /// </summary>
    internal sealed class BenchState
    {
        public readonly List<BenchItem> Items = new List<BenchItem>();
        volatile bool busy, cpuStress, gpuStress;
        public bool Busy { get { return busy; } set { busy = value; } }
        public bool CpuStress { get { return cpuStress; } set { cpuStress = value; } }
        public bool GpuStress { get { return gpuStress; } set { gpuStress = value; } }
        public DateTime CpuStressStart, GpuStressStart;
        public double GpuStressFps = -1;
        // the processor load in percent while the CPU stress runs; negative when there is no reading
        public double LiveLoad = -1;
        public volatile string LiveClock, LiveTemp;

        public BenchState()
        {
            // The disk test writes to the drive of the temp folder, so the name says which one.
            string drive = Path.GetPathRoot(Path.GetTempPath()).TrimEnd('\\');
            foreach (var kn in new[] { new[] { "cpu1", Loc.K("bn_cpu1") }, new[] { "cpun", Loc.K("bn_cpun") }, new[] { "ram", Loc.K("bn_ram") },
                                       new[] { "memtest", Loc.K("bn_mem") }, new[] { "disk", Loc.K("bn_disk", drive) }, new[] { "gpu", Loc.K("bn_gpu") } })
                Items.Add(new BenchItem { Key = kn[0], Name = kn[1] });
        }

        public BenchItem this[string key] { get { return Items.First(i => i.Key == key); } }
    }

    /// <summary>
    /// The benchmarks themselves. Each Run method measures for real, moves the item's Progress,
    /// returns early once cancel() turns true and leaves its result in the item as a marker.
    /// </summary>
    internal static class Bench
    {
        // How long each timed test runs; RUN ALL stays near half a minute.
        internal static double CpuSeconds = 3, GpuSeconds = 6;
        internal static int MemTestMB = 256, DiskMB = 256;

        // One unit of the fixed CPU workload: integer hashing and floating-point iteration, about
        // a third of a millisecond on a current core. The result is returned so the work cannot be
        // dropped.
        static double Unit(int seed)
        {
            uint x = (uint)seed * 2654435761u + 1;
            double z = 0, c = (seed % 97) / 100.0;
            for (int i = 0; i < 40000; i++)
            {
                x ^= x << 13; x ^= x >> 17; x ^= x << 5;
                z = z * z * 0.5 + c + (x & 1023) / 1e6;
                if (z > 2) z -= 2;
            }
            return z + x;
        }

        // Points are work units per second, so twice as fast a processor scores twice as much.
        static double CpuRun(BenchItem it, Func<bool> cancel, int threads)
        {
            long units = 0;
            var sw = Stopwatch.StartNew();
            var workers = new Thread[threads];
            for (int t = 0; t < threads; t++)
            {
                int id = t;
                workers[t] = new Thread(() =>
                {
                    int n = 0;
                    double sink = 0;
                    while (sw.Elapsed.TotalSeconds < CpuSeconds && !cancel())
                    {
                        sink += Unit(id * 100000 + n++);
                        Interlocked.Increment(ref units);
                    }
                }) { IsBackground = true, Priority = ThreadPriority.AboveNormal };
                workers[t].Start();
            }
            while (workers.Any(w => w.IsAlive))
            {
                it.Progress = Math.Min(1, sw.Elapsed.TotalSeconds / CpuSeconds);
                Thread.Sleep(50);
            }
            return Interlocked.Read(ref units) / sw.Elapsed.TotalSeconds;
        }

        static void CpuResult(BenchItem it, Func<bool> cancel, int threads)
        {
            double pts = CpuRun(it, cancel, threads);
            if (Cancelled(it, cancel)) return;
            it.Level = Level.Info;
            it.Result = Loc.N(pts, "#,0");
        }

        public static void RunCpu1(BenchItem it, Func<bool> cancel) { CpuResult(it, cancel, 1); }

        public static void RunCpuN(BenchItem it, Func<bool> cancel) { CpuResult(it, cancel, Environment.ProcessorCount); }

        static bool Cancelled(BenchItem it, Func<bool> cancel)
        {
            if (!cancel()) return false;
            it.Result = Loc.K("b_cancelled");
            it.Failed = true;
            return true;
        }

        /// <summary>
        /// Copies one 128 MB buffer into another again and again; each copy reads and writes every
        /// byte, so the speed counts both.
        /// </summary>
        public static void RunRam(BenchItem it, Func<bool> cancel)
        {
            const int size = 128 << 20;
            var a = new byte[size];
            var b = new byte[size];
            for (int i = 0; i < size; i += 4096) a[i] = (byte)i;
            Buffer.BlockCopy(a, 0, b, 0, size);
            double bytes = 0;
            var sw = Stopwatch.StartNew();
            while (sw.Elapsed.TotalSeconds < CpuSeconds && !cancel())
            {
                Buffer.BlockCopy(a, 0, b, 0, size);
                Buffer.BlockCopy(b, 0, a, 0, size);
                bytes += 4.0 * size;
                it.Progress = Math.Min(1, sw.Elapsed.TotalSeconds / CpuSeconds);
            }
            if (Cancelled(it, cancel)) return;
            it.Level = Level.Info;
            it.Result = Loc.N(bytes / sw.Elapsed.TotalSeconds / 1e9, "0.0") + " " + Loc.K("gb_s");
        }

        /// <summary>
        /// Writes four patterns into a block of memory (alternating bits, their inverse, each
        /// word's own index and its inverse) and reads each back; every word that differs is an
        /// error.
        /// </summary>
        public static void RunMemTest(BenchItem it, Func<bool> cancel)
        {
            var block = new ulong[(long)MemTestMB * 1024 * 1024 / 8];
            long errors = 0;
            Func<long, ulong>[] patterns =
            {
                i => 0x5555555555555555UL, i => 0xAAAAAAAAAAAAAAAAUL, i => (ulong)i, i => ~(ulong)i
            };
            for (int p = 0; p < patterns.Length && !cancel(); p++)
            {
                var pat = patterns[p];
                for (long i = 0; i < block.LongLength; i++) block[i] = pat(i);
                for (long i = 0; i < block.LongLength; i++)
                    if (block[i] != pat(i)) errors++;
                it.Progress = (p + 1.0) / patterns.Length;
            }
            if (Cancelled(it, cancel)) return;
            it.Level = errors == 0 ? Level.Good : Level.Bad;
            it.Result = errors == 0 ? Loc.K("mt_ok", Loc.N(MemTestMB) + " " + Loc.K("MB")) : Loc.K("mt_err", Loc.N(errors));
        }

        /// <summary>
        /// Writes a temporary file on the drive of the temp folder, straight through to the disk,
        /// reads it back and removes it. A drive with less than twice the file free is not tested.
        /// </summary>
        public static void RunDisk(BenchItem it, Func<bool> cancel)
        {
            string dir = Path.GetTempPath();
            long size = (long)DiskMB << 20;
            if (new DriveInfo(Path.GetPathRoot(dir)).AvailableFreeSpace < size * 2)
            {
                it.Result = Loc.K("b_nospace");
                it.Failed = true;
                return;
            }
            string path = Path.Combine(dir, "atlas-nebula-" + Guid.NewGuid().ToString("N") + ".tmp");
            var buf = new byte[4 << 20];
            new Random(7).NextBytes(buf);
            try
            {
                var sw = Stopwatch.StartNew();
                using (var fs = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None, 1 << 16, FileOptions.WriteThrough))
                {
                    for (long done = 0; done < size && !cancel(); done += buf.Length)
                    {
                        fs.Write(buf, 0, buf.Length);
                        it.Progress = 0.5 * done / size;
                    }
                    fs.Flush(true);
                }
                double wr = size / 1e6 / sw.Elapsed.TotalSeconds;
                // The read-back may partly come from the system's file cache.
                sw.Restart();
                using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.None, buf.Length, FileOptions.SequentialScan))
                {
                    for (long done = 0; done < size && !cancel(); done += buf.Length)
                    {
                        fs.Read(buf, 0, buf.Length);
                        it.Progress = 0.5 + 0.5 * done / size;
                    }
                }
                double rd = size / 1e6 / sw.Elapsed.TotalSeconds;
                if (Cancelled(it, cancel)) return;
                it.Level = Level.Info;
                it.Result = Loc.K("disk_wr", Loc.N(wr), Loc.N(rd));
            }
            finally
            {
                try { File.Delete(path); } catch { }
            }
        }

        /// <summary>
        /// The 3D test: the window runs on a thread of its own for GpuSeconds and the result is the
        /// average frame rate. Esc or closing the window cancels; a window that cannot be made
        /// means the test is not supported here.
        /// </summary>
        public static void RunGpu(BenchItem it, Func<bool> cancel)
        {
            double fps = 0;
            bool escaped = false, failed = false;
            var t = new Thread(() =>
            {
                try
                {
                    using (var w = new GpuWindow())
                    {
                        w.Run(() => cancel() || w.Elapsed >= GpuSeconds,
                              () =>
                              {
                                  it.Progress = Math.Min(1, w.Elapsed / GpuSeconds);
                                  return Loc.T("gpu_title", Loc.Num(w.Fps, "0"));
                              });
                        fps = w.Frames / Math.Max(0.001, w.Elapsed);
                        escaped = w.Escaped;
                    }
                }
                catch { failed = true; }
            }) { IsBackground = true };
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            t.Join();
            if (failed)
            {
                it.Result = Loc.K("b_unsupported");
                it.Failed = true;
            }
            else if (escaped || cancel())
            {
                it.Result = Loc.K("b_cancelled");
                it.Failed = true;
            }
            else
            {
                it.Level = Level.Info;
                it.Result = Loc.N(fps, "0.0") + " FPS";
            }
        }

        /// <summary>
        /// A load thread for every logical processor while CpuStress holds, and a monitor that once
        /// a second measures the load, reads the clock and temperature and calls changed.
        /// </summary>
        public static void StartCpuStress(BenchState st, Action changed)
        {
            for (int i = 0; i < Environment.ProcessorCount; i++)
            {
                int id = i;
                new Thread(() =>
                {
                    int n = 0;
                    double sink = 0;
                    while (st.CpuStress) sink += Unit(id * 100000 + n++);
                }) { IsBackground = true, Priority = ThreadPriority.BelowNormal }.Start();
            }
            new Thread(() =>
            {
                var proc = Process.GetCurrentProcess();
                proc.Refresh();
                TimeSpan cpu0 = proc.TotalProcessorTime;
                var sw = Stopwatch.StartNew();
                while (st.CpuStress)
                {
                    Thread.Sleep(1000);
                    if (!st.CpuStress) break;
                    proc.Refresh();
                    TimeSpan cpu1 = proc.TotalProcessorTime;
                    // This process's processor time over the wall time of every processor.
                    double load = (cpu1 - cpu0).TotalMilliseconds / (sw.Elapsed.TotalMilliseconds * Environment.ProcessorCount) * 100;
                    cpu0 = cpu1;
                    sw.Restart();
                    st.LiveClock = Collector.LiveClock();
                    st.LiveTemp = Collector.LiveTemp();
                    st.LiveLoad = Math.Max(0, Math.Min(100, load));
                    changed();
                }
                st.LiveLoad = -1;
                st.LiveClock = st.LiveTemp = null;
                changed();
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// The 3D window titled with the frame rate and the elapsed time until GpuStress is
        /// cleared, by STOP in the card or Esc in the window.
        /// </summary>
        public static void StartGpuStress(BenchState st, Action changed)
        {
            var t = new Thread(() =>
            {
                try
                {
                    using (var w = new GpuWindow())
                    {
                        w.Run(() => !st.GpuStress, () =>
                        {
                            st.GpuStressFps = w.Fps;
                            changed();
                            var el = TimeSpan.FromSeconds(w.Elapsed);
                            return Loc.T("gpu_stress_title", Loc.Num(w.Fps, "0"), ((int)el.TotalMinutes).ToString("00") + ":" + el.Seconds.ToString("00"));
                        });
                    }
                }
                catch { }
                st.GpuStress = false;
                st.GpuStressFps = -1;
                changed();
            }) { IsBackground = true };
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
        }
    }

    /// <summary>
    /// The 3D test window: 1280 x 720, a field of spinning shaded cubes over the nebula, drawn
    /// with System.Drawing as fast as it goes. Esc or the close box ends it.
    /// </summary>
    internal sealed class GpuWindow : Form
    {
        public double Elapsed { get { return clock.Elapsed.TotalSeconds; } }
        public double Fps { get; private set; }
        public long Frames { get; private set; }
        public bool Escaped { get; private set; }

        readonly Stopwatch clock = new Stopwatch();
        Bitmap sky, frame;
        // set once the run ends by itself, so only Esc or the close box counts as cancelling
        bool stopping;

        public GpuWindow()
        {
            Text = Loc.T("gpu_title", "…");
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(1280, 720);
            BackColor = Theme.BgBottom;
            KeyPreview = true;
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.Opaque, true);
            KeyDown += (s, e) => { if (e.KeyCode == Keys.Escape) { Escaped = true; Close(); } };
            FormClosing += (s, e) => { if (!stopping) Escaped = true; };
        }

        /// <summary>
        /// Draws frames until stop() turns true or the window closes; about twice a second the
        /// frame rate is measured and title() gives the new caption.
        /// </summary>
        public void Run(Func<bool> stop, Func<string> title)
        {
            Show();
            sky = new Bitmap(1280, 720);
            using (var g = Graphics.FromImage(sky)) Space.Paint(g, 1280, 720, 1f, 42);
            frame = new Bitmap(1280, 720);
            clock.Start();
            double mark = 0;
            long markFrames = 0;
            while (!IsDisposed && !Escaped && !stop())
            {
                using (var g = Graphics.FromImage(frame)) DrawScene(g, Elapsed);
                using (var g = CreateGraphics()) g.DrawImageUnscaled(frame, 0, 0);
                Frames++;
                if (Elapsed - mark >= 0.5)
                {
                    Fps = (Frames - markFrames) / (Elapsed - mark);
                    mark = Elapsed;
                    markFrames = Frames;
                    Text = title();
                }
                Application.DoEvents();
            }
            clock.Stop();
            stopping = true;
            if (!IsDisposed) Close();
        }

        // the eight corners and six faces of a unit cube
        static readonly float[][] Corners =
        {
            new[] { -1f, -1f, -1f }, new[] { 1f, -1f, -1f }, new[] { 1f, 1f, -1f }, new[] { -1f, 1f, -1f },
            new[] { -1f, -1f, 1f }, new[] { 1f, -1f, 1f }, new[] { 1f, 1f, 1f }, new[] { -1f, 1f, 1f }
        };
        static readonly int[][] Faces =
        {
            new[] { 0, 3, 2, 1 }, new[] { 4, 5, 6, 7 }, new[] { 0, 1, 5, 4 }, new[] { 2, 3, 7, 6 }, new[] { 1, 2, 6, 5 }, new[] { 0, 4, 7, 3 }
        };

        void DrawScene(Graphics g, double t)
        {
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.DrawImageUnscaled(sky, 0, 0);
            var polys = new List<Tuple<float, PointF[], Color>>();
            Color[] tints = { Theme.Cyan, Theme.Violet, Theme.Pink, Theme.Mint };
            // A 7 x 4 grid of cubes, each spinning at its own rate, the whole field swaying.
            for (int c = 0; c < 28; c++)
            {
                float gx = (c % 7 - 3) * 3.2f, gy = (c / 7 - 1.5f) * 3.2f;
                double ay = t * (0.7 + c % 5 * 0.13) + c, ax = t * (0.5 + c % 3 * 0.2) + c * 0.5, field = 0.35 * Math.Sin(t * 0.6);
                var p = new float[8][];
                for (int k = 0; k < 8; k++)
                {
                    float[] v = Corners[k];
                    float x = v[0], y = v[1], z = v[2];
                    float x1 = (float)(x * Math.Cos(ay) + z * Math.Sin(ay)), z1 = (float)(-x * Math.Sin(ay) + z * Math.Cos(ay));
                    float y1 = (float)(y * Math.Cos(ax) - z1 * Math.Sin(ax)), z2 = (float)(y * Math.Sin(ax) + z1 * Math.Cos(ax));
                    x1 += gx; y1 += gy;
                    float x2 = (float)(x1 * Math.Cos(field) + z2 * Math.Sin(field)), z3 = (float)(-x1 * Math.Sin(field) + z2 * Math.Cos(field)) + 18;
                    p[k] = new[] { x2, y1, z3 };
                }
                float mx = p.Average(v => v[0]), my = p.Average(v => v[1]), mz = p.Average(v => v[2]);
                foreach (int[] f in Faces)
                {
                    // The outward normal runs from the cube's centre to the face's; a face whose
                    // normal points away from the viewer (at the origin) is hidden.
                    float cx = f.Average(i => p[i][0]), cy = f.Average(i => p[i][1]), cz = f.Average(i => p[i][2]);
                    float nx = cx - mx, ny = cy - my, nz = cz - mz;
                    if (nx * cx + ny * cy + nz * cz >= 0) continue;
                    // lit from the upper left, in front of the field
                    float light = Math.Max(0f, (nx * -0.45f + ny * -0.55f + nz * -0.7f) / (float)Math.Sqrt(nx * nx + ny * ny + nz * nz));
                    var pts = f.Select(i => new PointF(640 + p[i][0] / p[i][2] * 700, 360 + p[i][1] / p[i][2] * 700)).ToArray();
                    polys.Add(Tuple.Create(cz, pts, Theme.Mix(Color.FromArgb(12, 10, 40), tints[c % tints.Length], 0.25f + 0.75f * light)));
                }
            }
            // painter's order: the farthest faces first
            foreach (var q in polys.OrderByDescending(q => q.Item1))
            {
                using (var b = new SolidBrush(Theme.A(q.Item3, 235))) g.FillPolygon(b, q.Item2);
                using (var pen = new Pen(Theme.A(Color.White, 70), 1f)) g.DrawPolygon(pen, q.Item2);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (frame != null) e.Graphics.DrawImageUnscaled(frame, 0, 0);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (sky != null) sky.Dispose();
                if (frame != null) frame.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
