/*
 * Draws a device report as a bitmap: a hero header, a status card with a score ring, summaries and
 * issues, a benchmark card, section cards and a footer, optionally topped by an orb clock and a
 * calendar card. RenderPage runs Layout twice with the same inputs: first on a tiny scratch bitmap
 * only to total the page height, then on a bitmap of that height painted over the Space backdrop.
 * Hero, StatusCard, Card, Row and Footer return their height whether or not they draw, so both
 * passes follow the same measuring path and land on the same positions. Every size goes through P,
 * which multiplies by the scale, and the fonts and string formats built in the constructor are
 * shared by all drawing methods until Dispose. BenchCard can also be called on its own with hover
 * and pressed keys, filling a dictionary of button hit rectangles.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.Linq;

namespace AtlasNebula
{
    /// <summary>
    /// Renders the report page as a bitmap (dashboard panels over the nebula backdrop),
    /// plus standalone widgets: an orb clock with gradient hands and a glass calendar card
    /// styled in the UI palette. All measurement/drawing is DPI-aware via a scale.
    /// </summary>
    sealed class Renderer : IDisposable
    {
        /// <summary>
        /// Scale factor given to the constructor; P multiplies every offset, size and font size by
        /// it, so the whole page grows in step with it.
        /// </summary>
        readonly float S;
        /// <summary>
        /// Page width in pixels, used to centre the hero and footer and to decide the wide layout
        /// in Layout.
        /// </summary>
        readonly float W;
        /// <summary>
        /// Fonts are created once per renderer at scaled sizes and released together in Dispose;
        /// the drawing methods never dispose them.
        /// </summary>
        readonly Font fTitle, fSub, fSection, fHeader, fLabel, fValue, fBadge, fNote;
        readonly Font fScore, fScoreSub, fSumLabel, fSumValue, fFoot, fChip;
        /// <summary>
        /// Multi-line format: typographic metrics, trailing spaces counted and word trimming. Text
        /// is both measured and drawn with it so heights agree, and it is also used for
        /// single-glyph measuring in tracked text.
        /// </summary>
        readonly StringFormat wrap;
        /// <summary>
        /// Single-line format that never wraps and ends overflowing text with an ellipsis, used
        /// where a label must stay on one row inside a fixed rectangle.
        /// </summary>
        readonly StringFormat one;
        /// <summary>
        /// Copy of the single-line format aligned to the far (right) edge.
        /// </summary>
        readonly StringFormat oneR;
        /// <summary>
        /// Copy of the wrapping format with centred alignment, used for the verdict under the ring
        /// and the footer line.
        /// </summary>
        readonly StringFormat center;

        // Persistent bench section (set during the layout pass)
        BenchState bench;
        /// <summary>
        /// When false, Layout still reserves space for the bench card and records benchRect, but
        /// paints nothing there.
        /// </summary>
        bool drawBench;
        /// <summary>
        /// Written by every Layout pass; RenderPage reports the value from the drawing pass through
        /// its out parameter.
        /// </summary>
        RectangleF benchRect;

        /// <summary>
        /// Builds the fonts and string formats at sizes scaled by scale; the renderer owns them and
        /// must be disposed, which RenderPage does with a using block.
        /// </summary>
        public Renderer(float width, float scale)
        {
            W = width;
            S = scale;
            fTitle = Theme.F(Theme.Brand, 31 * S, false);
            fSub = Theme.F(Theme.Body, 11 * S, true);
            fSection = Theme.FD(13.5f * S);
            fHeader = Theme.F(Theme.Body, 15 * S, true);
            fLabel = Theme.F(Theme.Body, 12.5f * S, false);
            fValue = Theme.F(Theme.Body, 13 * S, true);
            fBadge = Theme.F(Theme.Body, 9.5f * S, true);
            fNote = Theme.F(Theme.Body, 12 * S, false);
            fScore = Theme.F(Theme.Brand, 40 * S, false);
            fScoreSub = Theme.F(Theme.Body, 12 * S, true);
            fSumLabel = Theme.F(Theme.Body, 9.5f * S, true);
            fSumValue = Theme.F(Theme.Body, 13 * S, true);
            fFoot = Theme.F(Theme.Body, 11 * S, false);
            fChip = Theme.F(Theme.Body, 12.5f * S, true);

            // GenericTypographic leaves out the extra padding GDI+ adds to measured strings;
            // MeasureTrailingSpaces keeps spaces at the end of a string from measuring as zero
            // width.
            wrap = new StringFormat(StringFormat.GenericTypographic);
            wrap.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
            wrap.Trimming = StringTrimming.Word;
            // Ellipsis trimming together with NoWrap below keeps text to one line cut at the
            // layout rectangle's right edge.
            one = new StringFormat(StringFormat.GenericTypographic) { Trimming = StringTrimming.EllipsisCharacter };
            one.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoWrap;
            oneR = new StringFormat(one) { Alignment = StringAlignment.Far };
            center = new StringFormat(wrap) { Alignment = StringAlignment.Center };
        }

        /// <summary>
        /// Releases the fourteen fonts and the four string formats; using the renderer after this
        /// would draw with disposed objects.
        /// </summary>
        public void Dispose()
        {
            foreach (var f in new[]
            {
                fTitle, fSub, fSection, fHeader, fLabel, fValue, fBadge, fNote,
                fScore, fScoreSub, fSumLabel, fSumValue, fFoot, fChip
            })
            {
                f.Dispose();
            }

            wrap.Dispose();
            one.Dispose();
            oneR.Dispose();
            center.Dispose();
        }

        /// <summary>
        /// Converts a design unit to pixels at this renderer's scale, e.g. P(16) at scale 1.5 is
        /// 24.
        /// </summary>
        float P(float v) { return v * S; }

        /// <summary>
        /// Convenience overload: no clock override beyond the optional one, a fresh bench state,
        /// the bench card drawn, and the bench rectangle thrown away.
        /// </summary>
        public static Bitmap RenderPage(Report raw, bool laptop, int width, float scale, DateTime? clock = null)
        {
            RectangleF unused;
            return RenderPage(raw, laptop, width, scale, clock, null, true, out unused);
        }

        /// <summary>
        /// Report panel over the Space backdrop, with the clock/calendar widgets when a clock time
        /// is given. Pass a persistent <see cref="BenchState"/> and whether to draw the bench widget.
        /// </summary>
        public static Bitmap RenderPage(Report raw, bool laptop, int width, float scale, DateTime? clock, BenchState bench, bool drawBench, out RectangleF benchRect)
        {
            // Both layout passes use the localized copy, so the measured height matches the drawn
            // text.
            var r = raw.Localized();
            using (var renderer = new Renderer(width, scale))
            {
                // A missing state is replaced by a new BenchState so BenchCard never reads from
                // null.
                renderer.bench = bench ?? new BenchState();
                renderer.drawBench = drawBench;
                float pageH;
                // Measuring pass: only font and string metrics are needed, so a 4x4 bitmap is
                // enough; Theme.Quality is applied so the measuring context has the same settings
                // as the drawing one.
                using (var m = new Bitmap(4, 4))
                using (var mg = Graphics.FromImage(m))
                {
                    Theme.Quality(mg);
                    pageH = renderer.Layout(mg, r, laptop, false);
                }

                // Rounded up so a fractional height such as 1843.2 becomes 1844 and the last pixel
                // row of the footer is not cut off.
                int totalH = (int)Math.Ceiling(pageH);
                var bmp = new Bitmap(width, totalH, PixelFormat.Format32bppPArgb);
                using (var g = Graphics.FromImage(bmp))
                {
                    Theme.Quality(g);
                    // Paint order sets the stacking: backdrop first, then the panels, then the
                    // clock and calendar on top of the hero area.
                    Space.Paint(g, width, totalH, scale, 1977);
                    // The drawing pass repeats the same layout decisions with draw set, so every
                    // block lands at the offsets measured in the first pass.
                    renderer.Layout(g, r, laptop, true);
                    if (clock != null)
                    {
                        Widgets(g, width, scale, clock.Value);
                    }
                }

                // Taken after the drawing pass so it holds the rectangle the bench card occupies
                // on this bitmap.
                benchRect = renderer.benchRect;
                return bmp;
            }
        }

        /// <summary>
        /// Clock + calendar widgets: the clock at the page's top-right, the calendar at the top-left.
        /// </summary>
        public static void Widgets(Graphics g, float W, float S, DateTime t)
        {
            // A local P is needed because this method is static and cannot use the instance scale.
            float P(float v)
            {
                return v * S;
            }

            // Wide when the width is at least 760 scaled units, e.g. 1000 px at scale 1 is wide,
            // while at scale 1.5 the limit becomes 1140 px.
            bool wide = W >= P(760);
            float cD = wide ? P(118) : P(68);
            float cMargin = wide ? P(40) : P(14);
            float calSide = cD;
            float cy = wide ? P(108) : P(66);
            // The clock's centre sits one margin plus half a diameter from the right edge; at W
            // 1000, scale 1: diameter 118, margin 40, centre (901, 108).
            float cx = W - cMargin - calSide / 2f;
            Clock(g, cx, cy, cD, S, t, wide);
            // The calendar is a square the size of the clock's diameter, at the same left margin
            // and vertically centred on the clock's centre; with the numbers above it spans (40,
            // 49) to (158, 167).
            RectangleF cr = new RectangleF(cMargin, cy - cD / 2f, calSide, cD);
            Calendar(g, cr, S, t, wide);
        }

        // ---------- clock: Atlas Nebula orb, slim gradient hands ----------
        static void Clock(Graphics g, float cx, float cy, float d, float S, DateTime t, bool wide)
        {
            float P(float v)
            {
                return v * S;
            }

            // r is the orb radius; the glow, body, ring and ticks are all placed relative to the
            // centre and r.
            float r = d / 2f;
            using (var glow = new GraphicsPath())
            {
                // The glow ellipse reaches 1.45 radii out and fades from translucent violet at the
                // centre to fully transparent at its edge, so it has no visible rim.
                glow.AddEllipse(cx - r * 1.45f, cy - r * 1.45f, r * 2.9f, r * 2.9f);
                using (var pg = new PathGradientBrush(glow)
                {
                    CenterColor = Theme.A(Theme.Violet, 70),
                    SurroundColors = new[] { Theme.A(Theme.Violet, 0) }
                })
                {
                    g.FillPath(pg, glow);
                }
            }

            using (var body = new GraphicsPath())
            {
                body.AddEllipse(cx - r, cy - r, d, d);
                // Moving the gradient centre up and left of the true centre puts a lighter area on
                // the upper-left of the dark orb.
                using (var pg = new PathGradientBrush(body)
                {
                    CenterPoint = new PointF(cx - r * 0.3f, cy - r * 0.4f),
                    CenterColor = Color.FromArgb(235, 30, 26, 74),
                    SurroundColors = new[] { Color.FromArgb(235, 8, 9, 26) }
                })
                {
                    g.FillPath(pg, body);
                }
            }

            // The ring's gradient runs at 45 degrees over the orb's square, cyan at the top-left
            // to pink at the bottom-right.
            using (var ringG = new LinearGradientBrush(new RectangleF(cx - r, cy - r, d, d), Theme.Cyan, Theme.Pink, 45f))
            using (var ring = new Pen(ringG, P(wide ? 2.4f : 1.8f)))
            {
                g.DrawEllipse(ring, cx - r, cy - r, d, d);
            }

            // Sixty tick positions six degrees apart; in narrow mode only every fifth one, the
            // twelve hour marks, is drawn.
            for (int i = 0; i < 60; i++)
            {
                // i times pi/30 radians is i times 6 degrees, measured from 12 o'clock.
                double ang = i * Math.PI / 30.0;
                bool major = i % 5 == 0;
                if (!wide && !major)
                {
                    continue;
                }

                // Hour ticks start further from the rim than minute ticks (10 against 6 units when
                // wide, 7 in narrow mode) and all end 4 units inside the rim.
                float outer = r - P(major ? (wide ? 10 : 7) : 6);
                float inner = r - P(4);
                using (var pen = new Pen(major ? Theme.A(Theme.Cyan, 230) : Color.FromArgb(70, 170, 185, 255), P(major ? 1.8f : 1f))
                {
                    StartCap = LineCap.Round,
                    EndCap = LineCap.Round
                })
                {
                    // Using sin for x and minus cos for y puts angle zero at 12 o'clock and runs
                    // clockwise, the same convention the hands use.
                    g.DrawLine(pen, cx + (float)Math.Sin(ang) * outer, cy - (float)Math.Cos(ang) * outer,
                        cx + (float)Math.Sin(ang) * inner, cy - (float)Math.Cos(ang) * inner);
                }
            }
            // Hour and minute hands move continuously; the second hand steps each second.
            double sec = t.Second;
            // Minutes carry the seconds as a fraction so the minute hand sits between marks, e.g.
            // 30 min 15 s gives 30.25.
            double min = t.Minute + sec / 60.0;
            // Hours fold to 0–11 and carry the minutes, e.g. 14:30:15 gives 2 + 30.25/60 ≈ 2.504,
            // so the hour hand points about 75 degrees past 12.
            double hr = (t.Hour % 12) + min / 60.0;
            // Draws one hand given the fraction of a full turn, its length, its tail length, its
            // colour and its stroke width.
            Action<double, float, float, Color, float> hand = (frac, len, back, col, w) =>
            {
                double a = frac * Math.PI * 2.0;
                // The tail point lies opposite the tip, so each hand reaches a little past the
                // centre on the far side.
                float bx = cx - (float)Math.Sin(a) * back;
                float by = cy + (float)Math.Cos(a) * back;
                float tx = cx + (float)Math.Sin(a) * len;
                float ty = cy - (float)Math.Cos(a) * len;
                // A translucent stroke 3 units wider is drawn first and the solid stroke over it,
                // which gives the hand a soft glow.
                using (var glowP = new Pen(Theme.A(col, 60), w + P(3)) { StartCap = LineCap.Round, EndCap = LineCap.Round })
                {
                    g.DrawLine(glowP, bx, by, tx, ty);
                }

                using (var p = new Pen(col, w) { StartCap = LineCap.Round, EndCap = LineCap.Round })
                {
                    g.DrawLine(p, bx, by, tx, ty);
                }
            };
            // Hands are drawn hour, minute, second so the thin second hand sits on top; its longer
            // tail (0.18 r) sets it apart from the others.
            hand(hr / 12.0, r * 0.50f, r * 0.08f, Color.White, P(wide ? 3.6f : 2.6f));
            hand(min / 60.0, r * 0.74f, r * 0.08f, Theme.Cyan, P(wide ? 2.6f : 2f));
            hand(sec / 60.0, r * 0.82f, r * 0.18f, Theme.Pink, P(wide ? 1.3f : 1f));
            // The pink cap and the small white hub drawn after the hands hide the point where the
            // hand tails cross.
            using (var cap = new SolidBrush(Theme.Pink))
            {
                g.FillEllipse(cap, cx - P(4), cy - P(4), P(8), P(8));
            }

            using (var hub = new SolidBrush(Color.White))
            {
                g.FillEllipse(hub, cx - P(1.6f), cy - P(1.6f), P(3.2f), P(3.2f));
            }

            // digital readout under the orb
            using (var tf = Theme.F(Theme.Brand, P(wide ? 17 : 11), false))
            {
                // Invariant culture with HH keeps the readout as 24-hour digits whatever the UI
                // culture is.
                string txt = t.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
                // Measured with the typographic format so the text can be centred exactly under
                // the orb.
                SizeF sz = g.MeasureString(txt, tf, PointF.Empty, StringFormat.GenericTypographic);
                float textY = cy + r + P(wide ? 10 : 5);
                using (var sh = new SolidBrush(Theme.A(Theme.Violet, 90)))
                {
                    // Shadow copy shifted one unit right and down in translucent violet, drawn
                    // under the gradient text.
                    g.DrawString(txt, tf, sh, cx - sz.Width / 2f + P(1), textY + P(1), StringFormat.GenericTypographic);
                }

                // The gradient rectangle matches the measured text plus one pixel, so the colour
                // runs from cyan at the first digit to pink at the last.
                using (var lg = new LinearGradientBrush(new RectangleF(cx - sz.Width / 2f, textY, sz.Width + 1, sz.Height + 1), Theme.Cyan, Theme.Pink, 0f))
                {
                    g.DrawString(txt, tf, lg, cx - sz.Width / 2f, textY, StringFormat.GenericTypographic);
                }
            }
        }

        // ---------- calendar: glass nebula card with a gradient month header and binding holes ----------
        static void Calendar(Graphics g, RectangleF r, float S, DateTime t, bool wide)
        {
            float P(float v)
            {
                return v * S;
            }

            // Month and weekday names come from the culture Loc exposes, not from the thread
            // culture.
            var di = Loc.Culture.DateTimeFormat;

            // Corner radius of the card: 16 units wide, 10 narrow.
            float rad = P(wide ? 16 : 10);
            using (var halo = new GraphicsPath())
            {
                // The halo ellipse grows the card by 45 percent of its size on each side, e.g. a
                // 118-unit card gets a halo about 224 units across.
                var haloRect = RectangleF.Inflate(r, r.Width * 0.45f, r.Height * 0.45f);
                halo.AddEllipse(haloRect);
                using (var pg = new PathGradientBrush(halo)
                {
                    CenterColor = Theme.A(Theme.Cyan, 45),
                    SurroundColors = new[] { Theme.A(Theme.Cyan, 0) }
                })
                {
                    g.FillPath(pg, halo);
                }
            }

            // The same rounded path fills the body, clips the header strip and strokes the frame,
            // so all three share the card's outline.
            using (var path = Theme.Round(r, rad))
            {
                using (var body = new LinearGradientBrush(r, Color.FromArgb(235, 26, 24, 70),
                                                          Color.FromArgb(235, 8, 9, 26), 90f))
                {
                    g.FillPath(body, path);
                }

                // month header strip, clipped to the card
                float headH = r.Height * 0.27f;
                // The header strip is the top 27 percent of the card, e.g. about 31.9 units of a
                // 118-unit card.
                var head = new RectangleF(r.X, r.Y, r.Width, headH);
                // Clipping to the rounded path keeps the rectangular strip inside the card's
                // rounded top corners; saving and restoring the graphics state stops the clip from
                // reaching later drawing.
                var st = g.Save();
                g.SetClip(path);
                using (var strip = new LinearGradientBrush(head, Theme.A(Theme.Violet, 235), Theme.A(Theme.Pink, 220), 0f))
                {
                    g.FillRectangle(strip, head);
                }

                g.Restore(st);

                using (var frame = new LinearGradientBrush(r, Theme.Pink, Theme.Cyan, 45f))
                using (var pen = new Pen(frame, P(wide ? 2.2f : 1.6f)))
                {
                    g.DrawPath(pen, path);
                }

                // One centred, single-line, ellipsis-trimmed format is shared by the month, day
                // and weekday texts so a long name shrinks to an ellipsis instead of wrapping.
                using (var sf = new StringFormat())
                {
                    sf.Alignment = StringAlignment.Center;
                    sf.LineAlignment = StringAlignment.Center;
                    sf.Trimming = StringTrimming.EllipsisCharacter;
                    sf.FormatFlags = StringFormatFlags.NoWrap;

                    // The month name is uppercased with the same culture it came from.
                    string month = di.GetMonthName(t.Month).ToUpper(Loc.Culture);
                    using (var fm = Theme.F(Theme.Display, P(wide ? 12 : 8), Loc.IsZh))
                    using (var b = new SolidBrush(Color.White))
                    {
                        // The month is centred in the strip, inset 4 units at each side and nudged
                        // 1 unit down.
                        g.DrawString(month, fm, b, new RectangleF(r.X + P(4), r.Y + P(1), r.Width - P(8), headH), sf);
                    }

                    // binding holes in the header
                    using (var hole = new SolidBrush(Color.FromArgb(220, 8, 9, 26)))
                    {
                        // Two dark dots at a quarter and three quarters of the width sit across
                        // the card's top edge; when wide, holeR 3 and holeY r.Y + 1 put their
                        // centres 4 units below the edge.
                        float holeR = P(wide ? 3 : 2);
                        float holeY = r.Y + P(wide ? 4 : 3) - holeR;
                        g.FillEllipse(hole, r.X + r.Width * 0.25f - holeR, holeY, holeR * 2f, holeR * 2f);
                        g.FillEllipse(hole, r.X + r.Width * 0.75f - holeR, holeY, holeR * 2f, holeR * 2f);
                    }

                    // The body is everything below the header strip; the day number and the
                    // weekday line share it by fractions of its height.
                    float bodyY = r.Y + headH;
                    float bodyH = r.Height - headH;
                    using (var fd = Theme.F(Theme.Brand, P(wide ? 42 : 24), false))
                    using (var bd = new LinearGradientBrush(new RectangleF(r.X, bodyY, r.Width, bodyH * 0.7f), Color.White, Color.FromArgb(200, 210, 255), 90f))
                    {
                        // The day number is centred in the upper 66 percent of the body.
                        g.DrawString(t.Day.ToString(), fd, bd, new RectangleF(r.X, bodyY + P(wide ? 2 : 1), r.Width, bodyH * 0.66f), sf);
                    }

                    // Wide cards show the full weekday name and the year joined by a middle dot;
                    // narrow cards show only the abbreviated weekday.
                    string week = wide ? di.GetDayName(t.DayOfWeek).ToUpper(Loc.Culture) + "  ·  " + t.Year : di.GetAbbreviatedDayName(t.DayOfWeek).ToUpper(Loc.Culture);
                    using (var fw = Theme.F(Theme.Body, P(wide ? 10 : 8), true))
                    using (var bw = new SolidBrush(Theme.Cyan))
                    {
                        // The weekday line starts at 64 percent of the body height, slightly
                        // overlapping the day's box, and stays inset 4 units at each side.
                        g.DrawString(week, fw, bw, new RectangleF(r.X + P(4), bodyY + bodyH * 0.64f, r.Width - P(8), bodyH * 0.3f), sf);
                    }
                }
            }
        }

        // ---------- panel layout ----------
        float Layout(Graphics g, Report r, bool laptop, bool draw)
        {
            // Lays out the whole page from the top and returns its total height; draw false only
            // measures, draw true also paints, and both take the same path.
            bool wide = W >= P(760);
            float pad = wide ? P(22) : P(16);
            float gap = wide ? P(18) : P(14);
            // y is the running top of the next block; each block adds its height and the gaps are
            // added between blocks.
            float y = 0;

            // The hero header sits at the very top of the page.
            y += Hero(g, r, laptop, y, draw);

            // Sections flagged as laptop-only are dropped when the report is rendered in desktop
            // mode.
            var secs = r.Sections.Where(s => laptop || !s.LaptopOnly).ToList();

            // Content width between the side paddings, e.g. 1000 - 2 × 22 = 956 at scale 1.
            float inner = W - 2 * pad;
            // Narrow layout: status card, bench card and every section each take the full inner
            // width, stacked with a gap between them.
            if (!wide)
            {
                y += StatusCard(g, r, laptop, pad, y, inner, draw, -1);
                y += gap;
                // The bench rectangle is recorded in both passes; the card is painted only when
                // drawing and when drawBench is set.
                float benchH = BenchHeight(g, inner);
                benchRect = new RectangleF(pad, y, inner, benchH);
                if (draw && drawBench)
                {
                    // On the page the bench card is non-interactive: no hit dictionary and no
                    // hover or pressed key, with the current time for any stress timers.
                    BenchCard(g, benchRect, bench, false, null, null, null, DateTime.Now);
                }

                y += benchH;
                foreach (var s in secs)
                {
                    y += gap;
                    y += Card(g, s, pad, y, inner, draw, -1);
                }
            }
            else
            {
                // Wide layout: status takes 56 percent of the width left after one gap and the
                // bench card the rest, e.g. inner 956, gap 18: 525.28 and 412.72.
                float statusW = (inner - gap) * 0.56f;
                float secW = inner - gap - statusW;

                // Both top cards share the taller of the status card's natural height and the
                // bench card's height, so their bottoms line up.
                float statusH = Math.Max(StatusCard(g, r, laptop, pad, y, statusW, false, -1),
                                         BenchHeight(g, secW));
                // The status card is drawn with the shared height as its forced height, which
                // spreads any extra around its ring block.
                StatusCard(g, r, laptop, pad, y, statusW, draw, statusH);
                benchRect = new RectangleF(pad + statusW + gap, y, secW, statusH);
                if (draw && drawBench)
                {
                    BenchCard(g, benchRect, bench, false, null, null, null, DateTime.Now);
                }
                y += statusH;

                // Section cards in the paired area each get half the inner width less one gap,
                // e.g. (956 - 18) / 2 = 469.
                float cw = (inner - gap) / 2f;
                // Measures a card's natural height at column width; position does not change the
                // height, so 0,0 is passed.
                Func<Section, float> meas = s => Card(g, s, 0, 0, cw, false, -1);

                // Battery sections always go full width below the pairs; every other section
                // enters the pairing queue in report order.
                var left = secs.Where(s => s.Icon != "battery").ToList();
                var fullWidth = secs.Where(s => s.Icon == "battery").ToList();
                var rows = new List<List<Section>[]>();
                // Takes sections two at a time as a left and right column; when the pair differs a
                // lot in height, one later card may be stacked under the shorter side.
                while (left.Count > 0)
                {
                    Section l = left[0];
                    left.RemoveAt(0);
                    // A single leftover card either joins the shorter column of the last row or
                    // becomes the first full-width card.
                    if (left.Count == 0)
                    {
                        // odd one out
                        if (rows.Count > 0)
                        {
                            var last = rows[rows.Count - 1];
                            // Column height is the sum of its cards plus the gaps between them,
                            // e.g. [300, 150] with gap 18 is 468.
                            float lw = last[0].Sum(meas) + gap * (last[0].Count - 1);
                            float rw = last[1].Sum(meas) + gap * (last[1].Count - 1);
                            // The leftover joins the last row only if the columns differ by at
                            // least its height plus a gap less 40; e.g. columns 300 and 620 with a
                            // 120 card: 320 ≥ 98, so it goes under the 300 column.
                            if (Math.Abs(lw - rw) >= meas(l) + gap - P(40))
                            {
                                (lw < rw ? last[0] : last[1]).Add(l);
                                break;
                            }
                        }

                        // Otherwise it is put at the front of the full-width list and drawn before
                        // any battery section.
                        fullWidth.Insert(0, l);
                        break;
                    }

                    Section rr = left[0];
                    left.RemoveAt(0);
                    var la = new List<Section> { l };
                    var ra = new List<Section> { rr };
                    // diff is the height gap between the pair; only a gap over 90 units triggers
                    // the search for a filler card.
                    float lh = meas(l), rh = meas(rr), diff = Math.Abs(lh - rh);
                    if (diff > P(90))
                    {
                        // Picks the remaining card whose height plus a gap is closest to diff,
                        // skipping any that would overshoot by more than 60; e.g. diff 200: a 150
                        // card (168, error 32) qualifies, a 260 card (278 > 260) does not.
                        Section pick = null;
                        float best = float.MaxValue;
                        foreach (var cand in left)
                        {
                            float f = meas(cand) + gap;
                            if (f > diff + P(60))
                            {
                                continue;
                            }

                            float err = Math.Abs(diff - f);
                            if (err < best)
                            {
                                best = err;
                                pick = cand;
                            }
                        }

                        // The chosen filler leaves the queue, so it is not paired again, and is
                        // stacked under the shorter card.
                        if (pick != null)
                        {
                            left.Remove(pick);
                            (lh < rh ? la : ra).Add(pick);
                        }
                    }

                    // Each row holds exactly two column lists, left then right.
                    rows.Add(new[] { la, ra });
                }

                // Drawing the rows: each row is as tall as its taller column, and cards inside a
                // column are placed one below another with gaps.
                foreach (var row in rows)
                {
                    y += gap;
                    float cwL = row[0].Sum(meas) + gap * (row[0].Count - 1);
                    float cwR = row[1].Sum(meas) + gap * (row[1].Count - 1);
                    // Row height is the taller column stack, e.g. left [300, 150] → 468 and right
                    // [500] → 500 gives 500.
                    float rh = Math.Max(cwL, cwR);
                    for (int col = 0; col < 2; col++)
                    {
                        float colY = y; // this column's growing y
                        float cx = pad + col * (cw + gap);
                        float real = col == 0 ? cwL : cwR;
                        for (int i = 0; i < row[col].Count; i++)
                        {
                            // Each card gets its natural height, and the last card in a column is
                            // stretched by the row's spare height, e.g. the 150 card above becomes
                            // 182, so both columns end level.
                            float slot = meas(row[col][i]);
                            if (i == row[col].Count - 1)
                            {
                                slot += rh - real;
                            }

                            Card(g, row[col][i], cx, colY, cw, draw, slot);
                            colY += slot + gap;
                        }
                    }

                    y += rh;
                }

                // Full-width cards (a leftover section, then battery sections) follow the pairs at
                // the whole inner width.
                foreach (var s in fullWidth)
                {
                    y += gap;
                    y += Card(g, s, pad, y, inner, draw, -1);
                }
            }

            // The footer's height finishes the page total returned to RenderPage.
            y += Footer(g, r, y, draw);
            return y;
        }

        // ---------- sections ----------
        float Hero(Graphics g, Report r, bool laptop, float y0, bool draw)
        {
            // Everything in the hero is centred on the page's mid-line; the positions are fixed
            // offsets plus measured font heights, so the height is known without drawing.
            float cx = W / 2f;
            float y = y0 + P(22);
            float markSz = P(96);
            float titleY = y + markSz + P(12);
            // At scale 1 the title starts 130 units below the block's top: 22 padding, 96 logo, 12
            // gap.
            float titleH = fTitle.GetHeight(g);
            float subY = titleY + titleH + P(6);
            float subH = fSub.GetHeight(g);
            float chipY = subY + subH + P(14);
            float chipH = P(30);

            // Only painting is guarded; the height returned below is the same in both passes.
            if (draw)
            {
                // nebula logo mark
                Logo(g, cx, y + markSz / 2f, markSz);

                using (var path = new GraphicsPath())
                using (var sf = new StringFormat(StringFormat.GenericTypographic) { Alignment = StringAlignment.Center })
                {
                    // The title becomes a path so it can be outlined for the glow and then filled
                    // with a gradient.
                    path.AddString(Loc.T("app_title"), Theme.Brand, 0, fTitle.Size, new PointF(cx, titleY), sf);
                    RectangleF tb = path.GetBounds();
                    // Three outline passes from widest and faintest to narrowest and strongest:
                    // 7.5 units at alpha 22, 5 at 36, 2.5 at 50, which builds a soft violet halo
                    // round the letters.
                    for (int h = 3; h >= 1; h--)
                    {
                        using (var pen = new Pen(Theme.A(Theme.Violet, 22 + (3 - h) * 14), P(2.5f) * h) { LineJoin = LineJoin.Round })
                        {
                            g.DrawPath(pen, path);
                        }
                    }

                    // The gradient spans the title's own bounds, widened 1 pixel on each side,
                    // running cyan → pale violet → pink from left to right.
                    using (var lg = new LinearGradientBrush(new RectangleF(tb.X - 1, tb.Y, tb.Width + 2, tb.Height),
                                                            Theme.Cyan, Theme.Pink, 0f))
                    {
                        lg.InterpolationColors = new ColorBlend
                        {
                            Colors = new[] { Theme.Cyan, Color.FromArgb(214, 200, 255), Theme.Pink },
                            Positions = new[] { 0f, 0.5f, 1f }
                        };
                        g.FillPath(lg, path);
                    }
                }

                // The tagline is centred with 1.6 units of extra spacing after each character.
                DrawTracked(g, Loc.T("tagline"), fSub, Theme.A(Theme.Cyan, 210), cx, subY, P(1.6f), true);

                // machine chip below
                string chipLabel = string.IsNullOrEmpty(r.DeviceTitle) ? r.PcName : r.DeviceTitle;
                float chipMax = W - P(64);
                float iconD = P(18);
                // The label's width is capped so the whole chip fits within the page width less 64
                // units; the single-line format then adds an ellipsis to a longer name.
                float lw = Math.Min(g.MeasureString(chipLabel, fChip, PointF.Empty, one).Width,
                                    chipMax - iconD - P(30));
                float chipW = lw + iconD + P(30);
                var cr = new RectangleF(cx - chipW / 2f, chipY, chipW, chipH);
                // Chip width is label plus icon plus 30 units of inner spacing, and the corner
                // radius of half its height makes a pill.
                using (var cp = Theme.Round(cr, chipH / 2f))
                using (var fill = new SolidBrush(Color.FromArgb(150, 14, 16, 42)))
                using (var edge = new LinearGradientBrush(cr, Theme.A(Theme.Cyan, 170), Theme.A(Theme.Pink, 150), 0f))
                using (var epen = new Pen(edge, P(1.1f)))
                {
                    g.FillPath(fill, cp);
                    g.DrawPath(epen, cp);
                }

                // The chip icon reflects the laptop flag, not the report's contents.
                Icon(g, laptop ? "laptop" : "desktop",
                     new RectangleF(cr.X + P(13), cr.Y + (chipH - iconD) / 2f, iconD, iconD), Theme.Cyan);
                using (var br = new SolidBrush(Theme.Text))
                {
                    // The text box starts after the icon, is vertically centred on the font height
                    // and is 1.6 lines tall so descenders are not clipped.
                    var tr = new RectangleF(cr.X + P(13) + iconD + P(7), cr.Y + (chipH - fChip.GetHeight(g)) / 2f, lw + P(2), fChip.GetHeight(g) * 1.6f);
                    g.DrawString(chipLabel, fChip, br, tr, one);
                }
            }

            // Height from the block's top to 18 units below the chip.
            return chipY + chipH + P(18) - y0;
        }

        /// <summary>Brand mark: a shaded violet orb banded by a tilted cyan-to-pink ring.</summary>
        void Logo(Graphics g, float cx, float cy, float size)
        {
            // The orb is 30 percent of the mark's size in radius; the ring, halo and sparkles are
            // placed as fractions of size around the same centre.
            float orbR = size * 0.30f;

            // soft surround glow only (no hard circular backdrop — reads as the orb itself emitting light)
            using (var halo = new GraphicsPath())
            {
                // Soft violet glow 1.24 times the mark's size, fading to transparent at its edge.
                halo.AddEllipse(cx - size * 0.62f, cy - size * 0.62f, size * 1.24f, size * 1.24f);
                using (var pg = new PathGradientBrush(halo)
                {
                    CenterColor = Theme.A(Theme.Violet, 110),
                    SurroundColors = new[] { Theme.A(Theme.Violet, 0) }
                })
                {
                    g.FillPath(pg, halo);
                }
            }

            // The ring is drawn in a frame moved to the centre and turned 20 degrees
            // anticlockwise, which gives it its tilt.
            var iso = g.Save();
            g.TranslateTransform(cx, cy);
            g.RotateTransform(-20f);
            float ow = size * 1.02f, oh = size * 0.30f;
            using (var ring = new LinearGradientBrush(new RectangleF(-ow / 2f, -oh / 2f, ow, oh),
                                                      Theme.Cyan, Theme.Pink, 0f))
            using (var pen = new Pen(ring, P(2.6f)))
            {
                // The full ring is drawn first, so the orb painted next covers its back half.
                g.DrawEllipse(pen, -ow / 2f, -oh / 2f, ow, oh);

                // Orb with direct 3D shading (custom path gradient): lit ice-violet core → violet →
                // deep indigo limb.
                g.Restore(iso);
                // The saved state now holds the untransformed frame, so the orb is drawn in page
                // coordinates and the last Restore returns to it.
                iso = g.Save();
                using (var orbPath = new GraphicsPath())
                {
                    orbPath.AddEllipse(cx - orbR, cy - orbR, orbR * 2f, orbR * 2f);
                    // The blend runs from the dark indigo edge at the boundary, through violet at
                    // 60 percent, to the pale lilac at the offset centre point, which gives the
                    // sphere a light source at the upper-left.
                    using (var pg = new PathGradientBrush(orbPath)
                    {
                        CenterPoint = new PointF(cx - orbR * 0.35f, cy - orbR * 0.4f),
                        CenterColor = Color.FromArgb(255, 226, 214, 255),
                        SurroundColors = new[] { Color.FromArgb(255, 58, 26, 128) },
                        InterpolationColors = new ColorBlend
                        {
                            Colors = new[]
                            {
                                Color.FromArgb(255, 40, 16, 96), Color.FromArgb(255, 132, 84, 230),
                                Color.FromArgb(255, 232, 220, 255)
                            },
                            Positions = new[] { 0f, 0.6f, 1f }
                        }
                    })
                    {
                        g.FillPath(pg, orbPath);
                    }

                    // cool rim arc on the sphere edge
                    using (var rim = new Pen(Theme.A(Theme.Cyan, 150), P(1.2f)))
                    {
                        // A cyan arc from 120 to 250 degrees, measured clockwise from the positive
                        // x axis, traces the left edge of the orb.
                        g.DrawArc(rim, cx - orbR, cy - orbR, orbR * 2f, orbR * 2f, 120, 130);
                    }
                }

                // redraw the ring's near (lower) half in front of the orb
                g.TranslateTransform(cx, cy);
                // Back in the rotated frame, the clip keeps only the part of the ring with y at or
                // below zero, and the ring drawn again there passes in front of the orb.
                g.RotateTransform(-20f);
                g.SetClip(new RectangleF(-ow, 0, ow * 2f, oh));
                g.DrawEllipse(pen, -ow / 2f, -oh / 2f, ow, oh);
                // The clip is cleared before the state is restored so nothing later is masked.
                g.ResetClip();
            }

            // Brings back the untransformed state saved before the orb, so the sparkles use page
            // coordinates.
            g.Restore(iso);

            // bright sparkle on the ring's right end + a star flare on the left
            using (var sp = new SolidBrush(Theme.Cyan))
            {
                // A small cyan dot up and to the right of the orb, and a white flare from
                // Space.Flare up and to the left.
                g.FillEllipse(sp, cx + size * 0.38f, cy - size * 0.36f, P(6), P(6));
            }

            Space.Flare(g, cx - size * 0.44f, cy - size * 0.30f, P(8), Color.White);
        }

        /// <summary>
        /// Measures the status content at width w, then when drawing paints the card at the larger
        /// of that and forcedH; pass -1 to keep the natural height.
        /// </summary>
        float StatusCard(Graphics g, Report r, bool laptop, float x, float y, float w, bool draw, float forcedH)
        {
            // Natural height is measured with no extra space; the difference to the final height
            // is handed back in when drawing.
            float natural = StatusContent(g, r, laptop, x, y, w, false, 0f);

            float h = forcedH > natural ? forcedH : natural;
            if (draw)
            {
                CardBg(g, new RectangleF(x, y, w, h), true);
                // Extra is h - natural, which StatusContent splits evenly above and below the ring
                // block, so the header and issues keep their natural spacing.
                StatusContent(g, r, laptop, x, y, w, true, h - natural);
            }

            return h;
        }

        // Status card body: header, score ring + side summaries, issues. Natural height (extra
        // stretches only the ring block, keeping header+issues).
        float StatusContent(Graphics g, Report r, bool laptop, float x, float y, float w, bool draw, float extra)
        {
            // Stacks, inside a 16-unit padding, the title row, the ring and summaries block, a
            // divider and the issue list, and returns the total height including the split extra.
            float pad = P(16);
            float ix = x + pad;
            float iw = w - 2 * pad;
            float cy = y + pad;

            // Title row with a mode badge chosen by the laptop flag.
            cy += TitleRow(g, "status", Loc.T("status_title"), Loc.T(laptop ? "mode_laptop_b" : "mode_pc_b"),
                           Level.Info, ix, cy, iw, draw);

            // The ring colour and the verdict text both derive from the score for the chosen mode.
            int sc = r.Score(laptop);
            var sv = Report.VerdictLevel(sc);

            // ring on the left, summaries on the right
            float d = P(118);
            // The ring slot adds 26 units under the 118-unit ring for the verdict line.
            float slotH = d + P(26);

            var sums = r.Summaries.Where(s => laptop || !s.LaptopOnly).ToList();
            float sx = ix + d + P(28);
            float sw = ix + iw - sx;
            // Summaries are placed to the right of the ring in two columns when that area is wider
            // than 520 units, which means the card must be wider than 698 units.
            int cols = sw > P(520) ? 2 : 1;
            float rowStep = cols == 2 ? P(46) : P(37);
            float colGap = P(24);
            float colW = (sw - colGap * (cols - 1)) / cols;
            // Ceiling division for rows, e.g. 5 summaries in 2 columns need 3 rows.
            int nRows = ((sums.Count + cols - 1) / cols);
            float sumBlock = nRows * rowStep;
            // The block is as tall as the taller of ring slot and summaries, e.g. max(144, 3 × 46)
            // = 144, and each side is centred inside it.
            float block = Math.Max(slotH, sumBlock);
            // Half the extra space goes above the block here and the other half below it on the
            // line that follows the block.
            cy += extra / 2f;

            if (draw)
            {
                float ringCx = ix + d / 2f;
                // The ring's centre is moved down by half the spare height so it is centred in the
                // block.
                float ringCy = cy + (block - slotH) / 2f + d / 2f;
                Ring(g, ringCx, ringCy, d, sc, sv);

                using (var br = new SolidBrush(Theme.Of(sv)))
                {
                    // The verdict is centred under the ring in a box 10 units wider than the ring
                    // on each side.
                    g.DrawString(Report.Verdict(sc), fScoreSub, br,
                                 new RectangleF(ix - P(10), ringCy + d / 2f + P(8), d + P(20), P(18)), center);
                }

                // The summaries start lower by half the spare height so they are centred against
                // the ring.
                float sumY0 = cy + (block - sumBlock) / 2f;
                for (int i = 0; i < sums.Count; i++)
                {
                    var su = sums[i];
                    // In two columns items fill row by row: item 0 left, item 1 right, item 2 left
                    // on the next row, and so on.
                    int col = cols == 2 ? i % 2 : 0, rw = cols == 2 ? i / 2 : i;
                    float sx2 = sx + col * (colW + colGap), sy = sumY0 + rw * rowStep;
                    // Neutral summaries keep a cyan icon; warning or worse use their level colour.
                    Color ic = su.Level == Level.Info || su.Level == Level.None ? Theme.Cyan : Theme.Of(su.Level);
                    if (cols == 2)
                    {
                        // soft chip behind each summary in two-column mode
                        using (var cp = Theme.Round(new RectangleF(sx2 - P(10), sy + P(1), colW + P(10), rowStep - P(7)), P(10)))
                        using (var chip = new SolidBrush(Color.FromArgb(22, 150, 170, 255)))
                        using (var edge = new Pen(Theme.A(ic, 45), P(1)))
                        {
                            g.FillPath(chip, cp);
                            g.DrawPath(edge, cp);
                        }

                        // In two-column mode the text moves 4 units down to sit inside its chip.
                        sy += P(4);
                    }

                    Icon(g, su.Icon, new RectangleF(sx2, sy + P(4), P(15), P(15)), ic);
                    // Label in small tracked capitals, value below it on one line with an ellipsis
                    // if too wide.
                    DrawTracked(g, su.Label, fSumLabel, Theme.Muted, sx2 + P(21), sy + P(5), P(1.2f), false);
                    using (var vb = new SolidBrush(su.Level == Level.Warn || su.Level == Level.Bad ? Theme.Of(su.Level) : Theme.Text))
                    {
                        // A missing value shows as an em dash; only warning and bad values take a
                        // level colour, all others use the normal text colour.
                        g.DrawString(su.Value ?? "—", fSumValue, vb,
                                     new RectangleF(sx2, sy + P(19), colW - P(4), fSumValue.GetHeight(g) * 1.6f), one);
                    }
                }
            }

            // The extra is added twice in total, half before and half after the block, so the
            // divider below stays pinned under it.
            cy += block + P(12) + extra / 2f;

            // issues
            var issues = r.Issues.Where(i => laptop || !i.LaptopOnly).OrderByDescending(i => i.Penalty).ToList();
            // An empty issue list shows a single Good line with the no_issues text, drawn with a
            // check mark.
            if (issues.Count == 0)
            {
                issues.Add(new Issue { Text = Loc.T("no_issues"), Level = Level.Good });
            }

            if (draw)
            {
                // The divider sits 4 units above the first issue line.
                Divider(g, ix, cy - P(4), iw);
            }

            cy += P(8);
            foreach (var iss in issues)
            {
                // Issues with no level use the info colour.
                Color c = Theme.Of(iss.Level == Level.None ? Level.Info : iss.Level);
                float nw = iw - P(26);
                // Each issue wraps to the text width less the 26-unit marker column; the 4000-unit
                // height leaves measuring effectively unbounded.
                SizeF sz = g.MeasureString(iss.Text, fNote, new SizeF(nw, 4000), wrap);
                if (draw)
                {
                    if (iss.Level == Level.Good)
                    {
                        Check(g, new RectangleF(ix, cy + P(1), P(14), P(14)), c);
                    }
                    else
                    {
                        using (var sh = new SolidBrush(Theme.A(c, 60)))
                        {
                            g.FillEllipse(sh, ix + P(1), cy + P(2), P(12), P(12));
                        }

                        using (var dot = new SolidBrush(c))
                        {
                            g.FillEllipse(dot, ix + P(4), cy + P(5), P(6), P(6));
                        }
                    }

                    // Info issues are muted; others blend a quarter of their level colour into the
                    // text colour.
                    using (var nb = new SolidBrush(iss.Level == Level.Info ? Theme.Muted : Theme.Mix(Theme.Text, c, 0.25f)))
                    {
                        g.DrawString(iss.Text, fNote, nb, new RectangleF(ix + P(24), cy, nw, sz.Height + 2), wrap);
                    }
                }

                // Each issue advances by its wrapped height plus 8 units, so long issues push the
                // card taller.
                cy += sz.Height + P(8);
            }

            // Bottom padding is reduced by the 8 units already added after the last issue.
            cy += pad - P(8);
            return cy - y;
        }

        void Ring(Graphics g, float cx, float cy, float d, int score, Level lv)
        {
            // Stroke thickness of the track and the score arc.
            float th = P(11);
            // The arc rectangle is inset by half the stroke so the stroke stays inside the d-unit
            // ring.
            var arc = new RectangleF(cx - d / 2f + th / 2f, cy - d / 2f + th / 2f, d - th, d - th);
            using (var ha = new GraphicsPath())
            {
                // Glow 1.24 times the diameter in the verdict level's colour, fading to
                // transparent.
                ha.AddEllipse(cx - d * 0.62f, cy - d * 0.62f, d * 1.24f, d * 1.24f);
                using (var pg = new PathGradientBrush(ha)
                {
                    CenterColor = Theme.A(Theme.Of(lv), 50),
                    SurroundColors = new[] { Theme.A(Theme.Of(lv), 0) }
                })
                {
                    g.FillPath(pg, ha);
                }
            }

            // A faint full circle acts as the track the score arc fills.
            using (var track = new Pen(Color.FromArgb(34, 255, 255, 255), th))
            {
                g.DrawEllipse(track, arc);
            }

            // Sixty ticks just outside the ring, from 4 to 6 units out, with every fifth one
            // longer (8 units) and brighter.
            for (int i = 0; i < 60; i++)
            {
                double a = i * Math.PI * 2.0 / 60.0;
                float r1 = d / 2f + P(4), r2 = d / 2f + P(i % 5 == 0 ? 8 : 6);
                using (var p = new Pen(Color.FromArgb(i % 5 == 0 ? 90 : 40, 160, 180, 255), P(1)))
                {
                    g.DrawLine(p, cx + (float)(Math.Cos(a) * r1), cy + (float)(Math.Sin(a) * r1),
                        cx + (float)(Math.Cos(a) * r2), cy + (float)(Math.Sin(a) * r2));
                }
            }

            // The score maps to degrees of a full circle, e.g. 75 → 270.
            float sweep = 360f * score / 100f;
            // A good score uses cyan to mint; other levels run from their colour towards pink.
            Color c1 = lv == Level.Good ? Theme.Cyan : Theme.Of(lv);
            Color c2 = lv == Level.Good ? Theme.Mint : Theme.Mix(Theme.Of(lv), Theme.Pink, 0.4f);
            using (var grad = new LinearGradientBrush(new RectangleF(cx - d / 2f, cy - d / 2f, d, d), c1, c2, 45f))
            using (var p = new Pen(grad, th) { StartCap = LineCap.Round, EndCap = LineCap.Round })
            {
                // Starting at -90 degrees begins the arc at 12 o'clock and it runs clockwise.
                g.DrawArc(p, arc, -90f, sweep);
            }

            // The white dot marks the arc's end, e.g. a sweep of 270 puts it at 180 degrees, the
            // ring's left side.
            double ang = (-90 + sweep) * Math.PI / 180.0;
            float ex = cx + (float)(Math.Cos(ang) * arc.Width / 2f), ey = cy + (float)(Math.Sin(ang) * arc.Height / 2f);
            using (var h = new SolidBrush(Color.White))
            {
                g.FillEllipse(h, ex - P(3), ey - P(3), P(6), P(6));
            }

            // The number is measured with the typographic format and centred, then raised 6 units
            // to make room for the of100 label below.
            string num = score.ToString();
            SizeF ns = g.MeasureString(num, fScore, PointF.Empty, StringFormat.GenericTypographic);
            using (var b = new SolidBrush(Theme.Text))
            {
                g.DrawString(num, fScore, b, cx - ns.Width / 2f, cy - ns.Height / 2f - P(6), StringFormat.GenericTypographic);
            }

            DrawTracked(g, Loc.T("of100"), fSumLabel, Theme.Muted, cx, cy + ns.Height / 2f - P(4), P(1.5f), true);
        }

        /// <summary>
        /// Unlike the status card, drawing at a forced height does not move the content: it stays
        /// at the top and the spare height is left at the card's bottom.
        /// </summary>
        float Card(Graphics g, Section s, float x, float y, float w, bool draw, float forcedH)
        {
            // Content pass 1: natural height. Pass 2: drawn at forcedH (≥ natural) so sibling
            // cards in a row share a height; bg+content in one pass so there is no seam.
            float natural = CardContent(g, s, x, y, w, false);

            float h = forcedH > natural ? forcedH : natural;
            if (draw)
            {
                CardBg(g, new RectangleF(x, y, w, h), false);
                CardContent(g, s, x, y, w, true);
            }

            return h;
        }

        /// <summary>
        /// Returns the padded height of a section's title row and its rows; rows go in one column,
        /// or in two balanced columns on wide cards.
        /// </summary>
        float CardContent(Graphics g, Section s, float x, float y, float w, bool draw)
        {
            float pad = P(16);
            float ix = x + pad;
            float iw = w - 2 * pad;
            float cy = y + pad;

            cy += TitleRow(g, s.Icon, s.Title, s.Badge, s.BadgeLevel, ix, cy, iw, draw);

            var rows = s.Rows;

            // Two columns only for cards at least 800 units wide with four or more rows, which
            // also ensures rows[0] exists below.
            bool twoCol = w >= P(800) && rows.Count >= 4;
            if (!twoCol)
            {
                for (int i = 0; i < rows.Count; i++)
                {
                    cy += Row(g, rows[i], ix, cy, iw, draw, i == 0);
                }
            }
            else
            {
                int start = 0;
                // A leading header row spans the full width, above both columns.
                if (rows[0].Kind == RowKind.Header)
                {
                    cy += Row(g, rows[0], ix, cy, iw, draw, true);
                    start = 1;
                }

                // The gutter is 36 units; each column is half of what remains.
                float gc = P(36), half = (iw - gc) / 2f, ry0 = cy, lxp = ix, rxp = ix + half + gc;
                // measure each row at half width to find the most even split
                var hs = new List<float>();
                for (int i = start; i < rows.Count; i++)
                {
                    hs.Add(Row(g, rows[i], 0, 0, half, false, i == start));
                }

                float tot = hs.Sum();
                float b1 = 0, best = float.MaxValue;
                // The cut is the first index that gives the smallest taller column, e.g. heights
                // 40, 60, 30, 50 (total 180): cut 1 → 140, cut 2 → 100, cut 3 → 130, so rows 0–1
                // go left and 2–3 right.
                int cut = hs.Count / 2;
                for (int i = 1; i < hs.Count; i++)
                {
                    b1 += hs[i - 1];
                    float mx = Math.Max(b1, tot - b1);
                    if (mx < best)
                    {
                        best = mx;
                        cut = i;
                    }
                }

                // Each column keeps its own running y and the card continues below the taller one.
                float cyL = cy, cyR = cy;
                for (int i = 0; i < hs.Count; i++)
                {
                    Row row = rows[start + i];
                    if (i < cut)
                    {
                        cyL += Row(g, row, lxp, cyL, half, draw, i == 0);
                    }
                    else
                    {
                        cyR += Row(g, row, rxp, cyR, half, draw, i == cut);
                    }
                }

                if (draw)
                {
                    using (var sep = new Pen(Color.FromArgb(40, 140, 150, 220), P(1)))
                    {
                        // The vertical separator runs down the middle of the gutter, from just
                        // below the columns' top to 8 units above the taller column's end.
                        g.DrawLine(sep, ix + half + gc / 2f, ry0 + P(2), ix + half + gc / 2f, Math.Max(cyL, cyR) - P(8));
                    }
                }

                cy = Math.Max(cyL, cyR);
            }

            // Bottom padding is 6 units less than the top.
            cy += pad - P(6);
            return cy - y;
        }

        /// <summary>
        /// Lays out one row of the given kind at (ix, cy), drawing it only when draw is set, and
        /// returns the height it takes; an unknown kind takes no height.
        /// </summary>
        float Row(Graphics g, Row row, float ix, float cy, float iw, bool draw, bool firstRow)
        {
            float start = cy;
            switch (row.Kind)
            {
                case RowKind.Header:
                    // Headers after the first row get a faint divider with 6 units above and 10
                    // below; the first row has none.
                    if (!firstRow)
                    {
                        cy += P(6);
                        if (draw)
                        {
                            Divider(g, ix, cy, iw, true);
                        }

                        cy += P(10);
                    }

                    float bw = 0;
                    if (!string.IsNullOrEmpty(row.Badge))
                    {
                        // A header with a badge reserves the badge's width plus 10 units at the
                        // right, so the heading wraps before it.
                        bw = BadgeWidth(g, row.Badge) + P(10);
                    }

                    float hw = iw - bw;
                    // The heading height is its wrapped height in the remaining width.
                    float h = g.MeasureString(row.Label, fHeader, new SizeF(hw, 4000), wrap).Height;
                    if (draw)
                    {
                        using (var br = new SolidBrush(Theme.Text))
                        {
                            g.DrawString(row.Label, fHeader, br, new RectangleF(ix, cy, hw, h + 2), wrap);
                        }

                        if (bw > 0)
                        {
                            Badge(g, row.Badge, row.Level, ix + iw, cy + P(1));
                        }
                    }

                    // The row advances by the heading height plus 9 units.
                    cy += h + P(9);
                    break;
                case RowKind.KV:
                    // Key-value rows: the label takes 43 percent of the width and the value the
                    // rest less an 8-unit gap; the row is as tall as the taller wrapped side.
                    float lw = iw * 0.43f, vw = iw - lw - P(8);
                    float hl = g.MeasureString(row.Label, fLabel, new SizeF(lw, 4000), wrap).Height;
                    float hv = g.MeasureString(row.Value, fValue, new SizeF(vw, 4000), wrap).Height;
                    float h2 = Math.Max(hl, hv);
                    if (draw)
                    {
                        using (var lb = new SolidBrush(Theme.Muted))
                        {
                            g.DrawString(row.Label, fLabel, lb, new RectangleF(ix, cy + P(0.5f), lw, hl * 1.6f), wrap);
                        }

                        // Neutral values use the text colour; any other level colours the value
                        // text.
                        using (var vb = new SolidBrush(row.Level == Level.None || row.Level == Level.Info ? Theme.Text : Theme.Of(row.Level)))
                        {
                            g.DrawString(row.Value, fValue, vb, new RectangleF(ix + lw + P(8), cy, vw, hv + 2), wrap);
                        }
                    }

                    cy += h2 + P(7);
                    break;
                case RowKind.Bar:
                    // Bar rows have a fixed height: one label line, 6 units of gap, the 8-unit bar
                    // and 11 units under it.
                    float hLab = fLabel.GetHeight(g);
                    if (draw)
                    {
                        string valT = row.Value ?? "";
                        float valW = g.MeasureString(valT, fValue, new SizeF(10000, 1000), wrap).Width;
                        float labW = g.MeasureString(row.Label ?? "", fLabel, new SizeF(10000, 1000), wrap).Width;
                        Color vc = row.Level == Level.None || row.Level == Level.Info ? Theme.Text : Theme.Of(row.Level);
                        // If label and value fit side by side with 12 units to spare, both are
                        // drawn untrimmed with the value right-aligned.
                        if (valW + labW + P(12) <= iw)
                        {
                            using (var lb = new SolidBrush(Theme.Muted))
                            {
                                g.DrawString(row.Label, fLabel, lb, ix, cy, wrap);
                            }

                            using (var vb = new SolidBrush(vc))
                            {
                                g.DrawString(valT, fValue, vb, ix + iw - valW, cy - P(0.5f), wrap);
                            }
                        }
                        else
                        {
                            // Otherwise the value gets at most 62 percent of the width and both
                            // sides are cut to one line with an ellipsis.
                            float vw2 = Math.Min(valW, iw * 0.62f);
                            using (var lb = new SolidBrush(Theme.Muted))
                            {
                                g.DrawString(row.Label, fLabel, lb, new RectangleF(ix, cy, iw - vw2 - P(10), hLab * 1.6f), one);
                            }

                            using (var vb = new SolidBrush(vc))
                            {
                                g.DrawString(valT, fValue, vb, new RectangleF(ix + iw - vw2, cy - P(0.5f), vw2 + P(1), hLab * 1.6f), one);
                            }
                        }

                        // The bar sits 6 units under the label line and fills to row.Percent.
                        BarGfx(g, new RectangleF(ix, cy + hLab + P(6), iw, P(8)), row.Percent, row.Level);
                    }

                    cy += hLab + P(6) + P(8) + P(11);
                    break;
                case RowKind.Note:
                    // Note rows: wrapped text indented 12 units beside a 3-unit accent stripe as
                    // tall as the text.
                    float nw2 = iw - P(14);
                    float hn = g.MeasureString(row.Label, fNote, new SizeF(nw2, 4000), wrap).Height;
                    if (draw)
                    {
                        using (var acc = new SolidBrush(Theme.A(row.Level == Level.None ? Theme.Violet : Theme.Of(row.Level), 200)))
                        {
                            g.FillRectangle(acc, ix, cy + P(1), P(3), hn);
                        }

                        // Bad notes are drawn in red; every other level uses the muted colour.
                        using (var nb = new SolidBrush(row.Level == Level.Bad ? Theme.Red : Theme.Muted))
                        {
                            g.DrawString(row.Label, fNote, nb, new RectangleF(ix + P(12), cy, nw2, hn + 2), wrap);
                        }
                    }

                    cy += hn + P(9);
                    break;
            }

            return cy - start;
        }

        // ---------- persistent bench widget ----------
        static string BenchIcon(string key)
        {
            // Maps a bench key to an icon key: keys starting with cpu use cpu, ram and memtest use
            // ram, and others pass through, falling back to Icon's default glyph if unknown.
            return key.StartsWith("cpu") ? "cpu" : key == "ram" || key == "memtest" ? "ram" : key;
        }
        /// <summary>
        /// Height of one bench test row; BenchHeight and BenchCard both step by it.
        /// </summary>
        private float BenchItemH
        {
            get
            {
                return P(40);
            }
        }

        /// <summary>
        /// Height of the bench card at width w, built from fixed slots so it can be known before
        /// drawing: padding, the 42-unit title row (what TitleRow returns), six item rows, the
        /// stress buttons and the default note.
        /// </summary>
        public float BenchHeight(Graphics g, float w)
        {
            float pad = P(16), iw = w - 2 * pad;
            float noteH = g.MeasureString(Loc.T("b_note"), fNote, new SizeF(iw, 4000), wrap).Height;
            // At scale 1 with a 30-unit note: 16 + 42 + 240 + 8 + 36 + 10 + 30 + 16 - 4 = 394.
            return pad + P(42) + 6 * BenchItemH + P(8) + P(36) + P(10) + noteH + pad - P(4);
        }

        /// <summary>
        /// Draws the bench card into r. When interactive, it also draws the run buttons, writes
        /// their rectangles into hits under fixed keys, and styles a button as hovered or pressed
        /// when its key equals hover or pressed.
        /// </summary>
        public void BenchCard(Graphics g, RectangleF r, BenchState st, bool interactive,
            Dictionary<string, RectangleF> hits, string hover, string pressed, DateTime now)
        {
            CardBg(g, r, false);
            float pad = P(16), ix = r.X + pad, iw = r.Width - 2 * pad, y = r.Y + pad;
            // While any test or stress run is active, the run-all and per-test buttons are drawn
            // disabled.
            bool any = st.Busy || st.CpuStress || st.GpuStress;
            // Title row without a badge; its height moves y below the header.
            float th = TitleRow(g, "bench", Loc.T("sec_bench"), null, Level.Info, ix, y, iw, true);

            // header "Run all" pill
            if (interactive)
            {
                string all = Loc.T("b_all");
                // The run-all pill is as wide as its tracked label plus 36 units and is
                // right-aligned on the title row.
                float pw = MeasureTracked(g, all, fBadge, P(1)) + P(36), pillH = P(24);
                RectangleF pill = new RectangleF(ix + iw - pw, y, pw, pillH);
                if (hits != null)
                {
                    // Hit rectangles are written only when a dictionary is passed; drawing does
                    // not depend on it.
                    hits["bench_all"] = pill;
                }

                // The pill's play icon and label are always drawn; the primary style applies only
                // while it is enabled.
                PillButton(g, pill, all, "play", !any, true, hover == "bench_all", pressed == "bench_all");
            }

            y += th;

            // tests
            for (int i = 0; i < st.Items.Count; i++)
            {
                BenchItem it = st.Items[i];
                // Test rows start under the title at a fixed 40-unit step.
                float iy = y + i * BenchItemH;
                // When interactive, 36 units are kept at the right for the round run button.
                float rb = P(26), rightX = ix + iw - (interactive ? rb + P(10) : 0);
                Icon(g, BenchIcon(it.Key), new RectangleF(ix, iy + P(4), P(15), P(15)),
                     it.Key == "memtest" ? Theme.Pink : Theme.Cyan);
                string name = Loc.X(it.Name);
                // A running test shows its progress as a percentage; otherwise its result, or an
                // em dash before it has one.
                string res = it.Running ? Fmt0Pct(it.Progress)
                           : it.Result != null ? Loc.X(it.Result) : "—";
                // Running tests are amber, or red if their level is bad; failed ones muted;
                // finished ones mint, red or text by level; untested ones dim.
                Color resC = it.Running ? (it.Level == Level.Bad ? Theme.Red : Theme.Amber)
                           : it.Failed ? Theme.Muted
                           : it.Result != null ? (it.Level == Level.Good ? Theme.Mint : it.Level == Level.Bad ? Theme.Red : Theme.Text)
                           : Theme.Dim;
                // The result is measured first so the name's box ends 10 units before it and
                // ellipsis-trims if needed.
                float resW = g.MeasureString(res, fValue, new SizeF(10000, 100), wrap).Width;
                using (var nameBrush = new SolidBrush(Theme.Muted))
                {
                    g.DrawString(name, fLabel, nameBrush,
                                 new RectangleF(ix + P(23), iy + P(3), rightX - ix - P(23) - resW - P(10), fLabel.GetHeight(g) * 1.6f), one);
                }

                using (var resBrush = new SolidBrush(resC))
                {
                    g.DrawString(res, fValue, resBrush, rightX - resW, iy + P(2.5f), wrap);
                }

                // A 4-unit bar under the name shows progress while running; otherwise a 1-unit
                // line, brighter once a result exists.
                RectangleF bar = new RectangleF(ix + P(23), iy + P(25), rightX - ix - P(23), P(4));
                if (it.Running)
                {
                    // Progress is scaled to percent and held at least 2, so a test that has just
                    // started still shows some fill.
                    BarGfx(g, bar, Math.Max(2, it.Progress * 100), Level.Info);
                }
                else
                {
                    using (var track = new SolidBrush(Color.FromArgb(it.Result != null ? 40 : 22, 150, 170, 255)))
                    {
                        g.FillRectangle(track, bar.X, bar.Y + P(1.5f), bar.Width, P(1));
                    }
                }

                if (interactive)
                {
                    // The round button is at the row's right, with a hit key of bench_ plus the
                    // test key.
                    RectangleF rbR = new RectangleF(ix + iw - rb, iy + P(1), rb, rb);
                    string key = "bench_" + it.Key;
                    if (hits != null)
                    {
                        hits[key] = rbR;
                    }

                    RoundIconButton(g, rbR, !any, hover == key, pressed == key);
                }
            }

            // Advances past every item actually drawn, plus 8 units.
            y += st.Items.Count * BenchItemH + P(8);

            // stress pair
            float gap = P(10), half = (iw - gap) / 2, rbh = P(36);
            // Two equal stress buttons side by side with a 10-unit gap.
            RectangleF r1 = new RectangleF(ix, y, half, rbh), r2 = new RectangleF(ix + half + gap, y, half, rbh);
            // A running stress button shows the elapsed time since its start on a stop label; an
            // idle one shows its start label.
            string l1 = st.CpuStress ? Loc.T("st_stop", Elapsed(now - st.CpuStressStart)) : Loc.T("st_cpu_b");
            string l2 = st.GpuStress ? Loc.T("st_stop", Elapsed(now - st.GpuStressStart)) : Loc.T("st_gpu_b");
            if (interactive)
            {
                if (hits != null)
                {
                    hits["stress_cpu"] = r1;
                    hits["stress_gpu"] = r2;
                }

                // Each stress button is enabled only when no test is running and the other stress
                // run is off, so only one can be started at a time; a running one stays clickable
                // to stop it.
                StressButton(g, r1, l1, st.CpuStress, !st.Busy && !st.GpuStress, hover == "stress_cpu", pressed == "stress_cpu");
                StressButton(g, r2, l2, st.GpuStress, !st.Busy && !st.CpuStress, hover == "stress_gpu", pressed == "stress_gpu");
            }
            else
            {
                // The non-interactive card shows both stress buttons idle and disabled, whatever
                // the state says.
                StressButton(g, r1, Loc.T("st_cpu_b"), false, false, false, false);
                StressButton(g, r2, Loc.T("st_gpu_b"), false, false, false, false);
            }

            y += rbh + P(10);

            Color nc = Theme.Muted;
            string note;
            // During CPU stress the note lists the live load (only when not negative), clock and
            // temperature joined by middle dots after a CPU prefix, falling back to the generic
            // stress note when none are known.
            if (st.CpuStress)
            {
                var bits = new List<string>();
                if (st.LiveLoad >= 0)
                {
                    bits.Add(Loc.T("b_live", Loc.Num(st.LiveLoad, "0") + "%"));
                }

                if (st.LiveClock != null)
                {
                    bits.Add(Loc.X(st.LiveClock));
                }

                if (st.LiveTemp != null)
                {
                    bits.Add(Loc.X(st.LiveTemp));
                }

                note = bits.Count > 0 ? "CPU · " + string.Join(" · ", bits) : Loc.T("b_stress_note");
                nc = Theme.Amber;
            }
            else if (st.GpuStress)
            {
                // GPU stress shows frames per second, with one decimal below 100 and none above,
                // or the generic note while no rate is known.
                note = st.GpuStressFps > 0 ? Loc.T("b_gpu_live", Loc.Num(st.GpuStressFps, st.GpuStressFps < 100 ? "0.0" : "0")) : Loc.T("b_stress_note");
                nc = Theme.Amber;
            }
            else
            {
                note = Loc.T("b_note");
            }

            using (var nb = new SolidBrush(nc))
            {
                // The note wraps in the space left down to 8 units above the card's bottom.
                g.DrawString(note, fNote, nb, new RectangleF(ix, y, iw, r.Bottom - y - P(8)), wrap);
            }
        }

        /// <summary>
        /// Formats as total minutes and seconds, both at least two digits; minutes go beyond 59
        /// rather than rolling into hours, e.g. 125 s → 02:05 and 75 min → 75:00.
        /// </summary>
        static string Elapsed(TimeSpan t)
        {
            return ((int)t.TotalMinutes).ToString("00") + ":" + t.Seconds.ToString("00");
        }

        /// <summary>
        /// Treats p as a fraction, clamps negatives to 0, scales by 100 and formats with Loc.Num's
        /// pattern "0" before a percent sign, e.g. 0.37 → 37 before the sign.
        /// </summary>
        static string Fmt0Pct(double p)
        {
            return Loc.Num(Math.Max(0, p) * 100, "0") + "%";
        }

        /// <summary>
        /// Pill with a play triangle and a tracked label; enabled primary pills get a
        /// cyan-to-violet fill that brightens on hover and dims when pressed, while others get a
        /// flat dark fill.
        /// </summary>
        void PillButton(Graphics g, RectangleF r, string label, string icon, bool enabled, bool primary, bool hover, bool pressed)
        {
            using (var p = Theme.Round(r, r.Height / 2))
            {
                if (enabled && primary)
                {
                    using (var lg = new LinearGradientBrush(r, Theme.A(Theme.Cyan, pressed ? 160 : hover ? 240 : 210),
                                                            Theme.A(Theme.Violet, pressed ? 160 : hover ? 245 : 215), 0f))
                    {
                        g.FillPath(lg, p);
                    }
                }
                else
                {
                    using (var fill = new SolidBrush(Color.FromArgb(120, 30, 34, 70)))
                    {
                        g.FillPath(fill, p);
                    }
                }

                using (var pen = new Pen(Theme.A(enabled ? Theme.Cyan : Theme.Dim, 120), P(1)))
                {
                    g.DrawPath(pen, p);
                }
            }

            // Dark text on the bright primary fill, dim text otherwise.
            Color tc = enabled && primary ? Color.FromArgb(8, 10, 28) : Theme.Dim;
            float labW = MeasureTracked(g, label, fBadge, P(1));
            float iconSz = P(9);
            // Triangle and label are centred as one group: an 8-unit triangle, 6 units of space,
            // then the label, 14 units plus the label width in all.
            float sx = r.X + (r.Width - labW - P(14)) / 2f;
            Play(g, new RectangleF(sx, r.Y + (r.Height - iconSz) / 2f, P(8), iconSz), tc);
            DrawTracked(g, label, fBadge, tc, sx + P(14), r.Y + (r.Height - fBadge.GetHeight(g)) / 2f + P(0.5f), P(1), false);
        }

        /// <summary>
        /// Round button with a play triangle; when disabled its fill and edge fade and hover or
        /// pressed no longer change the fill.
        /// </summary>
        void RoundIconButton(Graphics g, RectangleF r, bool enabled, bool hover, bool pressed)
        {
            using (var p = new GraphicsPath())
            {
                p.AddEllipse(r);
                if (enabled)
                {
                    using (var lg = new LinearGradientBrush(r, Theme.A(Theme.Cyan, pressed ? 120 : hover ? 220 : 60),
                                                            Theme.A(Theme.Violet, pressed ? 120 : hover ? 230 : 70), 45f))
                    {
                        g.FillPath(lg, p);
                    }
                }
                else
                {
                    using (var fill = new SolidBrush(Color.FromArgb(60, 30, 34, 70)))
                    {
                        g.FillPath(fill, p);
                    }
                }

                using (var pen = new Pen(Theme.A(enabled ? Theme.Cyan : Theme.Dim, enabled ? 170 : 80), P(1)))
                {
                    g.DrawPath(pen, p);
                }
            }

            // On hover the fill turns bright, so the triangle turns dark to stay visible.
            Color tc = !enabled ? Theme.Dim : hover ? Color.FromArgb(8, 10, 28) : Theme.Cyan;
            Play(g, new RectangleF(r.X + r.Width * 0.38f, r.Y + r.Height * 0.30f, r.Width * 0.34f, r.Height * 0.40f), tc);
        }

        /// <summary>
        /// Stress button: red-to-amber fill while active, otherwise a dark fill that lightens when
        /// pressed or when hovered while enabled, with a flame icon and a tracked label centred as
        /// a group.
        /// </summary>
        void StressButton(Graphics g, RectangleF r, string label, bool active, bool enabled, bool hover, bool pressed)
        {
            // The border is red while active, pink when enabled and dim otherwise; only active or
            // enabled buttons get a strong edge.
            Color border = active ? Theme.Red : enabled ? Theme.Pink : Theme.Dim;
            using (var p = Theme.Round(r, P(12)))
            {
                if (active)
                {
                    using (var lg = new LinearGradientBrush(r, Theme.A(Theme.Red, pressed ? 140 : hover ? 230 : 200),
                                                            Theme.A(Theme.Amber, pressed ? 120 : hover ? 210 : 170), 0f))
                    {
                        g.FillPath(lg, p);
                    }
                }
                else
                {
                    using (var fill = new SolidBrush(pressed ? Color.FromArgb(200, 50, 30, 70)
                        : hover && enabled ? Color.FromArgb(190, 40, 26, 64) : Color.FromArgb(150, 24, 18, 48)))
                    {
                        g.FillPath(fill, p);
                    }
                }

                using (var pen = new Pen(Theme.A(border, enabled || active ? 170 : 70), P(1)))
                {
                    g.DrawPath(pen, p);
                }
            }

            // Active buttons use near-black text on the warm fill; idle ones use text or dim by
            // enabled state.
            Color tc = active ? Color.FromArgb(20, 6, 12) : enabled ? Theme.Text : Theme.Dim;

            float iconSz = P(14);
            float labW = MeasureTracked(g, label, fBadge, P(1));
            float total = iconSz + P(7) + labW;
            // The flame (14 units), a 7-unit space and the label are centred together inside the
            // button.
            float sx = r.X + (r.Width - total) / 2f;
            Flame(g, new RectangleF(sx, r.Y + (r.Height - iconSz) / 2f, iconSz, iconSz), active ? tc : enabled ? Theme.Pink : Theme.Dim);
            DrawTracked(g, label, fBadge, tc, sx + iconSz + P(7), r.Y + (r.Height - fBadge.GetHeight(g)) / 2f + P(0.5f), P(1), false);
        }

        /// <summary>
        /// Right-pointing triangle filling r: left edge top to bottom, tip at the middle of the
        /// right edge.
        /// </summary>
        static void Play(Graphics g, RectangleF r, Color c)
        {
            using (var br = new SolidBrush(c))
            {
                g.FillPolygon(br, new[]
                {
                    new PointF(r.X, r.Y), new PointF(r.Right, r.Y + r.Height / 2f),
                    new PointF(r.X, r.Bottom)
                });
            }
        }

        // simple flame: teardrop flame with an inner core
        static void Flame(Graphics g, RectangleF r, Color c)
        {
            // Points are given on a 16 by 16 grid and scaled to r's width, so the flame keeps its
            // shape at any size.
            float u = r.Width / 16f;
            Func<float, float, PointF> p = (x, y) => new PointF(r.X + x * u, r.Y + y * u);

            using (var outer = new GraphicsPath())
            {
                // Five cubic Béziers trace the outer teardrop, starting and ending at the bottom
                // centre (8, 15.5), with its tip near the top (9.6, 0.6).
                outer.AddBezier(p(8, 15.5f), p(3.5f, 15.5f), p(1.8f, 11.5f), p(3.6f, 8.2f));
                outer.AddBezier(p(3.6f, 8.2f), p(4.4f, 6.8f), p(5.2f, 7.6f), p(5.6f, 8.6f));
                outer.AddBezier(p(5.6f, 8.6f), p(5.2f, 5.2f), p(7.4f, 2.6f), p(9.6f, 0.6f));
                outer.AddBezier(p(9.6f, 0.6f), p(9.4f, 3.6f), p(14.6f, 6.4f), p(13.6f, 11.2f));
                outer.AddBezier(p(13.6f, 11.2f), p(13f, 14f), p(10.6f, 15.5f), p(8f, 15.5f));
                outer.CloseFigure();
                using (var ob = new SolidBrush(c))
                {
                    g.FillPath(ob, outer);
                }
            }

            using (var inner = new GraphicsPath())
            {
                // A smaller closed teardrop in the lower half is filled with a translucent warm
                // tone as the flame's core.
                inner.AddBezier(p(8, 14.6f), p(6, 14.6f), p(5.6f, 12.4f), p(6.6f, 10.8f));
                inner.AddBezier(p(6.6f, 10.8f), p(7.4f, 9.6f), p(8.2f, 9.2f), p(8.4f, 7.6f));
                inner.AddBezier(p(8.4f, 7.6f), p(10.4f, 9.4f), p(11, 11.6f), p(10.4f, 13f));
                inner.AddBezier(p(10.4f, 13f), p(10, 14), p(9.2f, 14.6f), p(8, 14.6f));
                inner.CloseFigure();
                using (var ib = new SolidBrush(Color.FromArgb(150, 255, 236, 180)))
                {
                    g.FillPath(ib, inner);
                }
            }
        }

        /// <summary>
        /// Draws a section title row (icon tile, tracked title, optional right-aligned badge,
        /// divider underneath) and returns its height, 42 units whether drawing or not.
        /// </summary>
        float TitleRow(Graphics g, string icon, string title, string badge, Level badgeLevel, float x, float y, float w, bool draw)
        {
            float tile = P(24);
            if (draw)
            {
                var tr = new RectangleF(x, y, tile, tile);
                using (var path = Theme.Round(tr, P(7)))
                {
                    using (var fill = new LinearGradientBrush(tr, Theme.A(Theme.Cyan, 60), Theme.A(Theme.Violet, 60), 45f))
                    {
                        g.FillPath(fill, path);
                    }

                    using (var pen = new Pen(Theme.A(Theme.Cyan, 120), P(1)))
                    {
                        g.DrawPath(pen, path);
                    }
                }

                Icon(g, icon, new RectangleF(x + P(4), y + P(4), tile - P(8), tile - P(8)), Theme.Cyan);

                // The title is centred vertically on the 24-unit tile and nudged 1 unit down.
                float ty = y + (tile - fSection.GetHeight(g)) / 2f + P(1);
                DrawTracked(g, title, fSection, Theme.Text, x + tile + P(10), ty, P(1.8f), false);

                if (!string.IsNullOrEmpty(badge))
                {
                    Badge(g, badge, badgeLevel, x + w, y + (tile - P(19)) / 2f);
                }
            }

            // The divider sits 2 units above the end of the tile plus 10 units, and 8 more units
            // follow before the content.
            float hh = tile + P(10);
            if (draw)
            {
                Divider(g, x, y + hh - P(2), w);
            }

            return hh + P(8);
        }

        /// <summary>
        /// Card background: a faint halo, a dark vertical gradient body, a gloss band on top, a
        /// gradient edge and two short cyan accent arcs; the hero flag makes the halo violet and
        /// the body a bit more opaque.
        /// </summary>
        void CardBg(Graphics g, RectangleF r, bool hero)
        {
            float rad = P(18);
            // Three outlines at 4.8, 3.2 and 1.6 units outside the card, each with a radius grown
            // by the same amount so the corners stay concentric.
            for (int h = 3; h >= 1; h--)
            {
                using (var path = Theme.Round(RectangleF.Inflate(r, P(h * 1.6f), P(h * 1.6f)), rad + P(h * 1.6f)))
                using (var pen = new Pen(Theme.A(hero ? Theme.Violet : Theme.Cyan, hero ? 14 : 8), P(1.6f)))
                {
                    g.DrawPath(pen, path);
                }
            }

            using (var path = Theme.Round(r, rad))
            {
                using (var body = new LinearGradientBrush(r, Color.FromArgb(hero ? 205 : 195, 18, 21, 54),
                                                          Color.FromArgb(hero ? 215 : 205, 9, 10, 30), 90f))
                {
                    g.FillPath(body, path);
                }

                // The gloss covers the top 60 units, or the whole card if it is shorter, and is
                // clipped to the rounded outline so it does not spill past the corners.
                var gr = new RectangleF(r.X, r.Y, r.Width, Math.Min(P(60), r.Height));
                using (var gloss = new LinearGradientBrush(gr, Color.FromArgb(18, 160, 180, 255), Color.FromArgb(0, 160, 180, 255), 90f))
                {
                    var st = g.Save();
                    g.SetClip(path);
                    g.FillRectangle(gloss, gr.X, gr.Y, gr.Width, gr.Height - 1);
                    g.Restore(st);
                }

                using (var edge = new LinearGradientBrush(r, Theme.A(Theme.Cyan, 150), Theme.A(Theme.Violet, 70), 60f))
                using (var pen = new Pen(edge, P(1.1f)))
                {
                    g.DrawPath(pen, path);
                }
            }

            // Two 50-degree arcs follow the top-left and bottom-right corner curves; GDI+ angles
            // run clockwise from the positive x axis, so 200 starts on the left side of the corner
            // and 20 on the right side.
            using (var ap = new Pen(Theme.A(Theme.Cyan, 210), P(2)) { StartCap = LineCap.Round, EndCap = LineCap.Round })
            {
                g.DrawArc(ap, r.X, r.Y, rad * 2, rad * 2, 200, 50);
                g.DrawArc(ap, r.Right - rad * 2, r.Bottom - rad * 2, rad * 2, rad * 2, 20, 50);
            }
        }

        /// <summary>
        /// Horizontal hairline at least 1 pixel tall; the normal one fades from cyan on the left to
        /// transparent violet on the right, the faint one fades in to the middle and out again.
        /// </summary>
        void Divider(Graphics g, float x, float y, float w, bool faint = false)
        {
            var rr = new RectangleF(x, y, w, Math.Max(1, P(1)));
            // The brush rectangle extends 1 pixel past the line at each end, and the colour blend
            // replaces the placeholder transparent endpoints.
            using (var b = new LinearGradientBrush(new RectangleF(x - 1, y, w + 2, rr.Height), Color.Transparent, Color.Transparent, 0f))
            {
                b.InterpolationColors = new ColorBlend
                {
                    Colors = faint
                    ? new[] { Color.FromArgb(0, 140, 150, 220), Color.FromArgb(55, 140, 150, 220), Color.FromArgb(0, 140, 150, 220) }
                    : new[] { Theme.A(Theme.Cyan, 140), Theme.A(Theme.Violet, 80), Theme.A(Theme.Violet, 0) },
                    Positions = new[] { 0f, 0.5f, 1f }
                };
                g.FillRectangle(b, rr);
            }
        }

        /// <summary>
        /// Badge width is the tracked text plus 8 units of inner space on each side, so Row can
        /// reserve exactly what Badge will draw.
        /// </summary>
        float BadgeWidth(Graphics g, string text)
        {
            return MeasureTracked(g, text, fBadge, P(1)) + P(16);
        }

        /// <summary>
        /// Pill badge whose right edge sits at right, tinted in the level's colour (muted for no
        /// level), with text inset 8 units and centred vertically.
        /// </summary>
        void Badge(Graphics g, string text, Level lv, float right, float y)
        {
            Color c = lv == Level.None ? Theme.Muted : Theme.Of(lv);
            float w = BadgeWidth(g, text), h = P(19);
            var r = new RectangleF(right - w, y, w, h);
            using (var path = Theme.Round(r, h / 2))
            {
                using (var fill = new SolidBrush(Theme.A(c, 34)))
                {
                    g.FillPath(fill, path);
                }

                using (var pen = new Pen(Theme.A(c, 170), P(1)))
                {
                    g.DrawPath(pen, path);
                }
            }

            DrawTracked(g, text, fBadge, c, r.X + P(8), r.Y + (h - fBadge.GetHeight(g)) / 2f + P(0.5f), P(1), false);
        }

        /// <summary>
        /// Progress bar: a rounded track, then a rounded fill to pct percent of the width, with a
        /// glow, a top sheen and a white tip.
        /// </summary>
        void BarGfx(Graphics g, RectangleF r, double pct, Level lv)
        {
            using (var path = Theme.Round(r, r.Height / 2))
            using (var track = new SolidBrush(Color.FromArgb(36, 160, 175, 255)))
            {
                g.FillPath(track, path);
            }

            float fw = (float)(r.Width * pct / 100.0);
            // A fill shorter than the bar's height grows to that height so the rounded end is a
            // full circle, e.g. width 200, height 8, pct 3 gives 6, raised to 8; a pct of 0 or
            // less draws only the track.
            if (fw < r.Height)
            {
                fw = pct > 0 ? r.Height : 0;
            }

            if (fw <= 0)
            {
                return;
            }

            RectangleF fr = new RectangleF(r.X, r.Y, fw, r.Height);
            Color c = lv == Level.Bad ? Theme.Red : lv == Level.Warn ? Theme.Amber : lv == Level.Good ? Theme.Mint : Theme.Cyan;
            // Fill colours by level: bad red, warn amber, good mint with cyan, info or none cyan
            // with violet; warn and bad fade towards pink.
            Color c2 = lv == Level.Good ? Theme.Cyan
                : lv == Level.Info || lv == Level.None ? Theme.Violet : Theme.Mix(c, Theme.Pink, 0.45f);
            using (var path2 = Theme.Round(fr, r.Height / 2))
            {
                // The glow is the fill grown 2 units on each side in a faint version of the end
                // colour.
                using (var glow = Theme.Round(RectangleF.Inflate(fr, P(2), P(2)), r.Height))
                using (var gb = new SolidBrush(Theme.A(c, 40)))
                {
                    g.FillPath(gb, glow);
                }

                // The gradient spans the fill's width plus a pixel each side, and at least 2
                // pixels, running from the second colour on the left to the level colour at the
                // tip.
                using (var fill = new LinearGradientBrush(new RectangleF(r.X - 1, r.Y, Math.Max(2, fw + 2), r.Height), c2, c, 0f))
                {
                    g.FillPath(fill, path2);
                }

                using (var sheen = new SolidBrush(Color.FromArgb(70, 255, 255, 255)))
                {
                    // The sheen stops half a height short of each end so it stays inside the
                    // rounded caps.
                    g.FillRectangle(sheen, fr.X + r.Height / 2, fr.Y + P(1.5f), Math.Max(0, fr.Width - r.Height), P(1.2f));
                }
            }

            using (var tip = new SolidBrush(Color.White))
            {
                // A white dot 60 percent of the bar's height sits just inside the fill's right
                // end.
                g.FillEllipse(tip, fr.Right - r.Height * 0.8f, fr.Y + r.Height * 0.2f, r.Height * 0.6f, r.Height * 0.6f);
            }
        }

        /// <summary>
        /// Tinted circle with a three-point check stroke placed by fractions of r.
        /// </summary>
        void Check(Graphics g, RectangleF r, Color c)
        {
            using (var bg = new SolidBrush(Theme.A(c, 50)))
            {
                g.FillEllipse(bg, r);
            }

            using (var p = new Pen(c, P(1.8f)) { StartCap = LineCap.Round, EndCap = LineCap.Round, LineJoin = LineJoin.Round })
            {
                g.DrawLines(p, new[]
                {
                    new PointF(r.X + r.Width * 0.27f, r.Y + r.Height * 0.52f),
                    new PointF(r.X + r.Width * 0.44f, r.Y + r.Height * 0.68f),
                    new PointF(r.X + r.Width * 0.74f, r.Y + r.Height * 0.34f)
                });
            }
        }

        /// <summary>
        /// Footer: a short rule with a centre dot, a centred line with the scan time and machine
        /// name, and the tracked app title; the returned height is the same whether or not it
        /// draws.
        /// </summary>
        float Footer(Graphics g, Report r, float y, bool draw)
        {
            float tagY = y + P(22);
            float footH = fFoot.GetHeight(g);
            if (draw)
            {
                float cx = W / 2f;
                using (var p = new Pen(Theme.A(Theme.Cyan, 90), P(1)))
                {
                    g.DrawLine(p, cx - P(70), tagY, cx - P(12), tagY);
                    g.DrawLine(p, cx + P(12), tagY, cx + P(70), tagY);
                }

                using (var d = new SolidBrush(Theme.Cyan))
                {
                    g.FillEllipse(d, cx - P(3), tagY - P(3), P(6), P(6));
                }

                using (var br = new SolidBrush(Theme.Muted))
                {
                    g.DrawString(Loc.T("scan_at", Loc.DateTimeShort(r.Time)) + "  ·  " + r.PcName, fFoot, br,
                                 new RectangleF(P(10), tagY + P(12), W - P(20), footH + 2), center);
                }

                DrawTracked(g, Loc.T("app_title") + "  ·  v1.4", fSumLabel, Theme.A(Theme.Violet, 230), cx,
                            tagY + P(16) + footH, P(2), true);
            }

            // The fixed offsets plus the two font heights match the drawn layout: 22 to the rule,
            // 16 more to the title line, and 26 units of bottom padding.
            return P(22) + P(16) + footH + fSumLabel.GetHeight(g) + P(26);
        }

        /// <summary>
        /// Width of text drawn with extra spacing after each character: the sum of each glyph's
        /// width plus the spacing, less the spacing after the last, e.g. glyphs 7 and 8 with
        /// spacing 1 give 16; empty text gives 0.
        /// </summary>
        float MeasureTracked(Graphics g, string text, Font f, float track)
        {
            float w = 0;
            foreach (var ch in text)
            {
                w += g.MeasureString(ch.ToString(), f, PointF.Empty, wrap).Width + track;
            }

            return Math.Max(0, w - track);
        }

        /// <summary>
        /// Draws text one character at a time, adding the spacing after each; centred mode first
        /// moves x left by half the tracked width, so x becomes the text's midpoint.
        /// </summary>
        void DrawTracked(Graphics g, string text, Font f, Color c, float x, float y, float track, bool centered)
        {
            if (centered)
            {
                x -= MeasureTracked(g, text, f, track) / 2f;
            }

            using (var br = new SolidBrush(c))
            {
                foreach (var ch in text)
                {
                    string glyph = ch.ToString();
                    g.DrawString(glyph, f, br, x, y, wrap);
                    // Each glyph is measured with the same format MeasureTracked uses, so drawing
                    // advances exactly as the centring measured.
                    x += g.MeasureString(glyph, f, PointF.Empty, wrap).Width + track;
                }
            }
        }

        // ---------- nebula line icons ----------
        public static void Icon(Graphics g, string key, RectangleF r, Color c)
        {
            // Icons are drawn on a 16 by 16 unit grid scaled to r's width, with a stroke at least
            // 1 pixel wide; X and Y turn grid units into page coordinates.
            float u = r.Width / 16f;
            using (var pen = new Pen(c, Math.Max(1f, 1.5f * u)) { StartCap = LineCap.Round, EndCap = LineCap.Round, LineJoin = LineJoin.Round })
            using (var accent = new SolidBrush(c))
            using (var dim = new SolidBrush(Theme.A(c, 70)))
            {
                Func<float, float> X = v => r.X + v * u;
                Func<float, float> Y = v => r.Y + v * u;
                switch (key)
                {
                    case "cpu":
                        using (var ch = Theme.Round(new RectangleF(X(3.5f), Y(3.5f), 9 * u, 9 * u), 1.5f * u))
                        {
                            g.DrawPath(pen, ch);
                        }

                        g.FillRectangle(dim, X(6), Y(6), 4 * u, 4 * u);
                        for (int i = 0; i < 3; i++)
                        {
                            float o = 5.5f + i * 2.5f;
                            g.DrawLine(pen, X(o), Y(1), X(o), Y(3));
                            g.DrawLine(pen, X(o), Y(13), X(o), Y(15));
                            g.DrawLine(pen, X(1), Y(o), X(3), Y(o));
                            g.DrawLine(pen, X(13), Y(o), X(15), Y(o));
                        }

                        break;
                    case "gpu":
                        using (var gp = Theme.Round(new RectangleF(X(1f), Y(4f), 14 * u, 8 * u), 1.5f * u))
                        {
                            g.DrawPath(pen, gp);
                        }

                        g.DrawEllipse(pen, X(7.5f), Y(5.5f), 5 * u, 5 * u);
                        g.FillEllipse(accent, X(9.4f), Y(7.4f), 1.2f * u, 1.2f * u);
                        g.DrawLine(pen, X(3.5f), Y(6.5f), X(5.5f), Y(6.5f));
                        g.DrawLine(pen, X(3.5f), Y(9.5f), X(5.5f), Y(9.5f));
                        g.DrawLine(pen, X(3f), Y(12), X(3f), Y(14));
                        g.DrawLine(pen, X(6f), Y(12), X(6f), Y(14));
                        break;
                    case "ram":
                        using (var rp = Theme.Round(new RectangleF(X(1f), Y(4f), 14 * u, 7 * u), 1f * u))
                        {
                            g.DrawPath(pen, rp);
                        }

                        for (int i = 0; i < 3; i++)
                        {
                            g.FillRectangle(dim, X(3f + i * 3.6f), Y(5.8f), 2.4f * u, 3.4f * u);
                        }

                        for (int i = 0; i < 6; i++)
                        {
                            g.DrawLine(pen, X(2.5f + i * 2.2f), Y(11), X(2.5f + i * 2.2f), Y(13.5f));
                        }

                        break;
                    case "disk":
                        using (var dp = Theme.Round(new RectangleF(X(1.5f), Y(2f), 13 * u, 12 * u), 2f * u))
                        {
                            g.DrawPath(pen, dp);
                        }

                        g.DrawEllipse(pen, X(4), Y(4), 6.5f * u, 6.5f * u);
                        g.FillEllipse(accent, X(6.6f), Y(6.6f), 1.4f * u, 1.4f * u);
                        g.FillEllipse(accent, X(11.4f), Y(11.2f), 1.4f * u, 1.4f * u);
                        break;
                    case "battery":
                        using (var bp = Theme.Round(new RectangleF(X(1f), Y(4.5f), 12.5f * u, 7 * u), 1.5f * u))
                        {
                            g.DrawPath(pen, bp);
                        }

                        g.FillRectangle(accent, X(13.8f), Y(6.5f), 1.4f * u, 3 * u);
                        g.FillRectangle(accent, X(3), Y(6.5f), 2.2f * u, 3 * u);
                        g.FillRectangle(accent, X(6), Y(6.5f), 2.2f * u, 3 * u);
                        g.FillRectangle(dim, X(9), Y(6.5f), 2.2f * u, 3 * u);
                        break;
                    case "board":
                        using (var mp = Theme.Round(new RectangleF(X(1.5f), Y(1.5f), 13 * u, 13 * u), 1.5f * u))
                        {
                            g.DrawPath(pen, mp);
                        }

                        g.FillRectangle(dim, X(4), Y(4), 4.5f * u, 4.5f * u);
                        g.DrawRectangle(pen, X(4), Y(4), 4.5f * u, 4.5f * u);
                        g.DrawLine(pen, X(10.5f), Y(4.5f), X(12.5f), Y(4.5f));
                        g.DrawLine(pen, X(10.5f), Y(7), X(12.5f), Y(7));
                        g.DrawLine(pen, X(4), Y(11.5f), X(12.5f), Y(11.5f));
                        break;
                    case "os":
                        g.FillRectangle(accent, X(2), Y(2), 5.5f * u, 5.5f * u);
                        g.FillRectangle(accent, X(8.5f), Y(2), 5.5f * u, 5.5f * u);
                        g.FillRectangle(accent, X(2), Y(8.5f), 5.5f * u, 5.5f * u);
                        g.FillRectangle(dim, X(8.5f), Y(8.5f), 5.5f * u, 5.5f * u);
                        break;
                    case "monitor":
                    case "desktop":
                        using (var sp = Theme.Round(new RectangleF(X(1), Y(2), 14 * u, 9.5f * u), 1.5f * u))
                        {
                            g.DrawPath(pen, sp);
                        }

                        g.DrawLine(pen, X(8), Y(11.5f), X(8), Y(14));
                        g.DrawLine(pen, X(5), Y(14), X(11), Y(14));
                        break;
                    case "laptop":
                        using (var lp = Theme.Round(new RectangleF(X(2.5f), Y(3f), 11 * u, 7.5f * u), 1.2f * u))
                        {
                            g.DrawPath(pen, lp);
                        }

                        g.DrawLine(pen, X(0.8f), Y(12.8f), X(15.2f), Y(12.8f));
                        g.DrawLine(pen, X(2.5f), Y(10.5f), X(1), Y(12.8f));
                        g.DrawLine(pen, X(13.5f), Y(10.5f), X(15), Y(12.8f));
                        break;
                    case "net":
                        g.DrawArc(pen, X(1), Y(3), 14 * u, 14 * u, 225, 90);
                        g.DrawArc(pen, X(3.5f), Y(5.5f), 9 * u, 9 * u, 225, 90);
                        g.DrawArc(pen, X(6), Y(8), 4 * u, 4 * u, 225, 90);
                        g.FillEllipse(accent, X(7), Y(11.6f), 2 * u, 2 * u);
                        break;
                    case "bench":
                        g.DrawArc(pen, X(1.5f), Y(3), 13 * u, 13 * u, 160, 220);
                        g.DrawLine(pen, X(8), Y(9.5f), X(11.5f), Y(5.5f));
                        g.FillEllipse(accent, X(6.8f), Y(8.3f), 2.4f * u, 2.4f * u);
                        break;
                    // Any key not listed here, including bench keys that BenchIcon passes through
                    // unchanged, draws a zigzag pulse line instead of failing.
                    default:
                        g.DrawLines(pen, new[]
                        {
                            new PointF(X(0.8f), Y(8.5f)), new PointF(X(4), Y(8.5f)), new PointF(X(6), Y(3)),
                            new PointF(X(9), Y(13.5f)), new PointF(X(11), Y(8.5f)), new PointF(X(15.2f), Y(8.5f))
                        });
                        break;
                }
            }
        }
    }
}
