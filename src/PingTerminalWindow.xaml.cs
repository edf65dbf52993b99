/*
 * Shows a terminal-style window that probes one host over and over, either by ICMP echo or by a
 * TCP connect to a port, and prints each outcome as a coloured line. On load it builds a
 * FlowDocument with a single paragraph and writes a header. A background loop then runs each probe
 * and passes the result to the UI thread. There the line is appended, the paragraph is capped, and
 * running success and fail totals are pushed into two trend collections bound to a LiveCharts line
 * chart. Closing the window clears the flag that ends the loop.
 */
using LiveChartsCore;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using Microsoft.Win32;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace CarbonPinger
{
    public partial class PingTerminalWindow : Window
    {
        private string target;
        private string mode;
        private int port;
        /// <summary>
        /// All output goes into this one paragraph; it stays null until Loaded, and both append
        /// methods return early while it is null.
        /// </summary>
        private Paragraph mainParagraph;

        /// <summary>
        /// Running totals. Each probe adds one to exactly one of them, and both trends then gain a
        /// point, so the two series always stay the same length.
        /// </summary>
        private int successCount = 0;
        private int failCount = 0;

        public ObservableCollection<ISeries> PingResultsSeries { get; set; } = new ObservableCollection<ISeries>();

        /// <summary>
        /// These hold cumulative totals, not per-probe values: after success, fail, success the
        /// success trend is 1,1,2 and the fail trend is 0,1,1.
        /// </summary>
        private ObservableCollection<int> successTrend = new ObservableCollection<int>();
        private ObservableCollection<int> failTrend = new ObservableCollection<int>();
        /// <summary>
        /// Shared by the UI thread and the background loop. Closing sets it false, which ends the
        /// loop after its current iteration and makes AppendStyledPingLine drop late results.
        /// </summary>
        private bool isRunning = true;
        /// <summary>
        /// Trimming only happens in UpdateChart, which runs when the total probe count is a
        /// multiple of 5, so a trend can hold up to 34 points between trims.
        /// </summary>
        private const int MaxPoints = 30;
        /// <summary>
        /// Remembers whether the chart panel is shown, so the fade plays only when the width
        /// crosses the threshold, not on every resize.
        /// </summary>
        private bool chartVisible = false;
        /// <summary>
        /// port defaults to 0 and is read only by the TCP probe and its formatted line.
        /// </summary>
        public PingTerminalWindow(string target, string mode, int port = 0)
        {
            InitializeComponent();
            this.target = target;
            this.mode = mode;
            this.port = port;
            this.SizeChanged += Window_SizeChanged;
            this.Closing += (s, e) => isRunning = false;
            this.Title = $"{mode} Host: {target}";

            // Initialize LiveCharts
            PingResultsSeries.Add(new LineSeries<int>
            {
                Values = successTrend,
                Name = "Successes",
                GeometrySize = 4,
                Stroke = new SolidColorPaint(SKColors.LimeGreen, 2),
                Fill = new SolidColorPaint(new SKColor(50, 255, 50, 80)), // Slightly transparent fill
                LineSmoothness = 1
            });
            PingResultsSeries.Add(new LineSeries<int>
            {
                Values = failTrend,
                Name = "Fails",
                GeometrySize = 4,
                Stroke = new SolidColorPaint(SKColors.Red, 2),
                Fill = new SolidColorPaint(new SKColor(255, 0, 0, 80)),
                LineSmoothness = 1
            });

            // X labels and separators are hidden, so points are just an unlabeled sequence.
            XAxes = new Axis[]
            {
                new Axis
                {
                    LabelsPaint = null,
                    TextSize = 0,
                    ShowSeparatorLines = false
                }
            };

            // The Y axis starts at zero because the plotted totals never go negative.
            YAxes = new Axis[]
            {
                new Axis
                {
                    Name = "Pings",
                    NamePaint = new SolidColorPaint(SKColors.White),
                    LabelsPaint = new SolidColorPaint(SKColors.White),
                    TextSize = 14,
                    MinLimit = 0,
                    SeparatorsPaint = new SolidColorPaint(SKColors.Gray.WithAlpha(40))
                }
            };

            // Binding to itself lets the XAML resolve PingResultsSeries, XAxes and YAxes against
            // this window.
            this.DataContext = this;
            this.Loaded += PingTerminalWindow_Loaded;
        }

        public Axis[] XAxes { get; set; }
        public Axis[] YAxes { get; set; }
        /// <summary>
        /// SizeChanged can fire before the named elements exist, hence the null check. At 900 or
        /// wider the chart gets a 2* column; below that the column is collapsed to zero width.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Ensure chart column and container are not null
            if (ChartContainer == null || ChartColumn == null)
                return;

            // Logic for chart side panel
            if (this.ActualWidth >= 900)
            {
                if (!chartVisible)
                {
                    ChartContainer.Visibility = Visibility.Visible;
                    ChartColumn.Width = new GridLength(2, GridUnitType.Star);
                    var fade = (Storyboard)FindResource("FadeInChart");
                    fade.Begin();
                    chartVisible = true;
                }
            }
            else
            {
                ChartContainer.Visibility = Visibility.Collapsed;
                ChartColumn.Width = new GridLength(0);
                chartVisible = false;
            }
        }
        /// <summary>
        /// Drops the oldest points from the front, so the chart keeps the most recent MaxPoints
        /// totals.
        /// </summary>
        private void UpdateChart()
        {
            while (successTrend.Count > MaxPoints) { successTrend.RemoveAt(0); }
            while (failTrend.Count > MaxPoints) { failTrend.RemoveAt(0); }
        }

        
        private async void PingTerminalWindow_Loaded(object sender, RoutedEventArgs e)
        {
            isRunning = true;

            var flowDoc = new FlowDocument
            {
                PagePadding = new Thickness(0),
                FontFamily = new FontFamily("Consolas"),
                FontSize = 15,
                Background = Brushes.Black,
                Foreground = Brushes.White
            };

            mainParagraph = new Paragraph { Margin = new Thickness(10, 5, 10, 5), LineHeight = 20 };
            flowDoc.Blocks.Add(mainParagraph);
            terminalOutput.Document = flowDoc;

            // The header is written before the loop starts, so it is always the first text in the
            // paragraph.
            AppendPingStartHeader(mode, target);

            await Dispatcher.InvokeAsync(() =>
            {
                terminalOutput.ScrollToHome();
                terminalOutput.CaretPosition = terminalOutput.Document.ContentStart;
            });

            // The probe loop runs on the thread pool and is not awaited, so slow probes never
            // block the UI; every UI change goes through the Dispatcher.
            _ = Task.Run(async () =>
            {
                while (isRunning)
                {
                    bool success = false;
                    long time = -1;
                    string error = null;

                    // A mode containing neither "ICMP" nor "TCP" skips probing, and with success
                    // false and no error it is reported as "Closed".
                    if (mode.Contains("ICMP"))
                    {
                        try
                        {
                            using var ping = new Ping();
                            // A reply with any non-Success status leaves error null, so the line
                            // reads "No response".
                            var reply = await ping.SendPingAsync(target, 1000);
                            if (reply.Status == IPStatus.Success)
                            {
                                success = true;
                                time = reply.RoundtripTime;
                            }
                        }
                        catch (Exception ex) { error = ex.Message; }
                    }
                    else if (mode.Contains("TCP"))
                    {
                        try
                        {
                            using (var client = new TcpClient())
                            {
                                var stopwatch = Stopwatch.StartNew();
                                // The connect races a one-second delay. If the delay wins, the
                                // connect is left unawaited and the client is disposed when the
                                // using block ends.
                                var connectTask = client.ConnectAsync(target, port);
                                var timeoutTask = Task.Delay(1000);
                                var completedTask = await Task.WhenAny(connectTask, timeoutTask);
                                stopwatch.Stop();

                                // The elapsed time covers whichever task finished first, and it
                                // counts only when the connect won and the socket is connected.
                                if (completedTask == connectTask && client.Connected)
                                {
                                    success = true;
                                    time = stopwatch.ElapsedMilliseconds;
                                }
                            }
                        }
                        catch (Exception ex) { error = ex.Message; }
                    }

                    // Results are handed to the UI thread because the append code touches WPF
                    // elements and the chart collections.
                    await Dispatcher.InvokeAsync(async () =>
                    {
                        await AppendStyledPingLine(success, target, mode, port: port, time: time, error: error);
                    });


                    // The wait follows each probe, so the period between probes is the probe's own
                    // time plus one second.
                    await Task.Delay(1000);
                }
            });
        }
        
        /// <summary>
        /// Called on the UI thread from the loop. Result text comes first in the lines, with
        /// counters and chart data updated afterwards.
        /// </summary>
        private async Task AppendStyledPingLine(bool success, string target, string mode, int? port = null, long time = -1, string error = null)
        {
            if (!isRunning || mainParagraph == null) return;

            var line = new List<Inline>
    {
        new Run(success ? "[ ✔ ] " : "[ ✖ ] ") { Foreground = success ? Brushes.LimeGreen : Brushes.Red },
        new Run(mode + " ") { Foreground = Brushes.Gray }
    };

            // Add target with visual hierarchy
            if (mode == "ICMP")
            {
                line.Add(new Run(target) { Foreground = Brushes.Cyan });
            }
            else if (mode == "TCP" && port.HasValue)
            {
                line.Add(new Run($"Port {port} ") { Foreground = Brushes.Orange });
                line.Add(new Run("→ ") { Foreground = Brushes.DarkCyan, FontWeight = FontWeights.Bold });
                line.Add(new Run(target) { Foreground = Brushes.Cyan });
            }

            // Final result styling
            line.Add(new Run("— ") { Foreground = Brushes.DarkGray, FontWeight = FontWeights.Bold });

            if (success)
            {
                // A round trip of 0 ms, possible for a fast local host, prints "Open" instead of a
                // time.
                if (time > 0)
                {
                    line.Add(new Run("Responded in ") { Foreground = Brushes.White });
                    line.Add(new Run($"{time}ms") { Foreground = Brushes.LimeGreen });
                }
                else
                {
                    line.Add(new Run("Open") { Foreground = Brushes.White });
                }
            }
            else
            {
                // Failure text takes the exception message first; without one it shows "No
                // response" for ICMP and "Closed" for anything else.
                line.Add(new Run(!string.IsNullOrEmpty(error) ? error : (mode == "ICMP" ? "No response" : "Closed"))
                {
                    Foreground = Brushes.Gray
                });
            }

            // The newline run ends the visual line inside the single shared paragraph.
            line.Add(new Run("\n"));

            await Dispatcher.InvokeAsync(() =>
            {
                foreach (var inline in line)
                {
                    mainParagraph.Inlines.Add(inline);
                }

                // Each probe line adds 5 to 9 runs, so the cap keeps roughly 110 to 200 lines.
                // Trimming from the front removes the header first and can leave a partial line at
                // the top.
                while (mainParagraph.Inlines.Count > 1000)
                    mainParagraph.Inlines.Remove(mainParagraph.Inlines.FirstInline);

                terminalOutput.ScrollToEnd();

                // Both trends are appended on every probe, the unchanged total repeating its last
                // value, so the two series stay aligned point for point.
                if (success)
                {
                    successCount++;
                    successTrend.Add(successCount);
                    failTrend.Add(failCount);
                    SuccessCounter.Text = successCount.ToString();
                }
                else
                {
                    failCount++;
                    failTrend.Add(failCount);
                    successTrend.Add(successCount);
                    FailCounter.Text = failCount.ToString();
                }

                // Only update chart every 5 pings for better performance
                if ((successCount + failCount) % 5 == 0) UpdateChart();
            });
        }
        private void AppendPingStartHeader(string mode, string target)
        {
            if (mainParagraph == null) return;

            mainParagraph.Inlines.Add(new Run("[START] ") { Foreground = Brushes.Yellow });
            mainParagraph.Inlines.Add(new Run("Attempting to reach \"") { Foreground = Brushes.Gray });
            mainParagraph.Inlines.Add(new Run(target) { Foreground = Brushes.LimeGreen });
            mainParagraph.Inlines.Add(new Run("\" using mode [") { Foreground = Brushes.Gray });
            mainParagraph.Inlines.Add(new Run(mode) { Foreground = Brushes.Cyan });
            mainParagraph.Inlines.Add(new Run("]\n\n") { Foreground = Brushes.Gray });

            // Scrolling is queued rather than awaited, so it runs after the header runs are laid
            // out.
            Dispatcher.InvokeAsync(() => terminalOutput.ScrollToEnd());
        }




        private void TopBar_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a left-button press starts a drag of the window.
            if (e.ChangedButton == MouseButton.Left) this.DragMove();
        }

        private void MiniBtn_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void MaxBtn_Click(object sender, RoutedEventArgs e)
        {
            // Toggles between maximized and normal; a minimized window becomes maximized.
            this.WindowState = this.WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void ExportToFile_Click(object sender, RoutedEventArgs e)
        {
            var sfd = new SaveFileDialog
            {
                Title = "Export Terminal Output",
                Filter = "Text Files (*.txt)|*.txt",
                FileName = $"PingLog_{DateTime.Now:yyyyMMdd_HHmmss}.txt"
            };

            if (sfd.ShowDialog() == true)
            {
                // TextRange.Text yields plain text without colours, and only what survives the
                // 1000-inline cap is exported.
                var text = new TextRange(terminalOutput.Document.ContentStart, terminalOutput.Document.ContentEnd).Text;
                File.WriteAllText(sfd.FileName, text);
                MessageBox.Show("Exported to " + sfd.FileName, "Export Complete", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
    }
}
