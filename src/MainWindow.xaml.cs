/*
 * Drives a wizard-style installer window through language choice, terms acceptance, folder and
 * switch options, a progress page, and then a finished or error page. The _page field decides
 * which panel is visible: ShowPage sets it and toggles the panels, and UpdateChrome rebuilds the
 * step rail and the Back/Next buttons for that page, while OnNext and OnBack move between pages.
 * ApplyLanguage refills every text from Strings for _lang and has to run again whenever _lang
 * changes. StartInstall passes the chosen folder and shortcut switch to InstallRunner and feeds
 * its progress into SetProgress; while it runs, _installing blocks closing. RunSnapshots replays
 * the same page setups offscreen, writes one PNG per language and page, and then shuts the
 * application down.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace MelviVio
{
    /// <summary>
    /// The ZALROREN Manager installer.
    ///
    /// Five steps - Language -> Terms -> Options -> Install -> Finished - each with one job.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Error is not a numbered step of its own; BuildSteps draws it at the install station, the
        /// same as Install.
        /// </summary>
        private enum Page { Language, Terms, Options, Install, Done, Error }

        /// <summary>
        /// The denominator in every "step n of" eyebrow; Done and Error have no eyebrow.
        /// </summary>
        private const int StepCount = 4;

        private readonly bool _demo;                        // render without touching the machine
        private readonly string? _existingDir;              // where a previous install lives
        private string _lang;
        private string _installDir;
        /// <summary>
        /// While this is set, SpaceText shows it instead of the size line, and CanInstall stays
        /// false.
        /// </summary>
        private string? _folderError;    // a translation key; cleared by the next pick
        private Page _page;
        private bool _installing;
        private InstallResult? _lastError;
        /// <summary>
        /// Null when FreeBytes reports nothing; the free figure is then omitted and LowSpace is
        /// false.
        /// </summary>
        private long? _free;
        /// <summary>
        /// SetProgress drops animated values below this, so the bar never runs backwards during a
        /// run.
        /// </summary>
        private double _shown;                              // last progress fraction drawn

        public MainWindow(string[] args)
        {
            // Returns the text after "--name=" in the first matching argument, or null if none
            // matches; for "--lang=de" and name "lang", Substring(4 + 3) yields "de". The match is
            // ordinal, so case counts.
            string? Arg(string name) =>
                args.FirstOrDefault(a => a.StartsWith("--" + name + "=", StringComparison.Ordinal))?.Substring(name.Length + 3);

            InitializeComponent();
            // Without a payload the window always runs in demo mode; demo skips launching and
            // writing the language choice, and RunAsync receives the flag.
            _demo = !Product.HasPayload || args.Contains("--demo");
            // A --lang value is accepted only if it is one of Strings.Languages; otherwise
            // Strings.Detect chooses.
            _lang = Strings.Languages.Contains(Arg("lang")!) ? Arg("lang")! : Strings.Detect();
            // The fake switch exercises the "existing" path without polluting the disk, which
            // would otherwise shadow the real scenario once you launch the thing you just built
            _existingDir = args.Contains("--fake-existing") ? InstallEnvironment.DefaultDirectory() : InstallEnvironment.FindExisting();
            // A found previous install is preselected so that an update lands in place; otherwise
            // the default directory is used.
            _installDir = _existingDir ?? InstallEnvironment.DefaultDirectory();

            VersionText.Text = "v" + Product.Version;
            PreviewChip.Visibility = _demo ? Visibility.Visible : Visibility.Collapsed;
            BuildLanguageTiles();

            // Dragging is up to us; the chrome is custom
            Root.SizeChanged += (s, e) =>
            {
                // Rounds the window's corners with a 14-pixel radius; the rectangle is in absolute
                // size, so it is rebuilt on every resize.
                Root.Clip = new RectangleGeometry(new Rect(0, 0, Root.ActualWidth, Root.ActualHeight), 14, 14);
            };
            // Both the title bar and the hero area can drag the window; OnDrag filters out button
            // presses.
            TitleBar.MouseLeftButtonDown += OnDrag;
            Hero.MouseLeftButtonDown += OnDrag;

            // Cancelling here also covers Alt+F4 and the system menu, not only CloseButton, which
            // UpdateChrome disables separately.
            Closing += (s, e) => { if (_installing) e.Cancel = true; };  // never abandoned mid-write

            // Texts are applied before the first ShowPage so the first page and its step rail
            // never render empty.
            ApplyLanguage();
            ShowPage(Page.Language);
        }

        /// <summary>
        /// Every lookup follows the current _lang, so strings fetched before a language change stay
        /// stale until ApplyLanguage runs.
        /// </summary>
        private string S(string key) => Strings.Get(_lang, key);
        /// <summary>
        /// Upper-cases with the casing rules of the chosen language, using en-GB for English; _lang
        /// must be a valid culture name or GetCultureInfo throws.
        /// </summary>
        private string Upper(string text) => text.ToUpper(CultureInfo.GetCultureInfo(_lang == "en" ? "en-GB" : _lang));

        // ----------------------------------------------------------------- language page ----

        /// <summary>
        /// One tile per language: the flag, the language written in its own script, and its
        /// code beneath.
        /// </summary>
        private void BuildLanguageTiles()
        {
            foreach (string code in Strings.Languages)
            {
                var row = new StackPanel { Orientation = Orientation.Horizontal };
                // The flag element for this code sits in the tile's first column, with the
                // two-line label beside it.
                row.Children.Add(Flags.Build(code, 33));

                var label = new StackPanel { Margin = new Thickness(14, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
                label.Children.Add(new TextBlock
                {
                    Text = Strings.NativeName(code),
                    FontFamily = (FontFamily)FindResource("Sans"),
                    FontWeight = FontWeights.SemiBold,
                    FontSize = 15,
                    Foreground = (Brush)FindResource("Text0Brush"),
                });
                label.Children.Add(new TextBlock
                {
                    Text = code.ToUpperInvariant(),
                    FontFamily = (FontFamily)FindResource("Mono"),
                    FontSize = 10.5,
                    Foreground = (Brush)FindResource("Text3Brush"),
                    Margin = new Thickness(0, 1, 0, 0),
                });
                row.Children.Add(label);

                // All tiles share the group "lang", so checking one unchecks the rest; Tag carries
                // the code that the Checked handler reads back.
                var tile = new RadioButton
                {
                    Style = (Style)FindResource("LangTile"),
                    GroupName = "lang",
                    Tag = code,
                    Content = row,
                    Margin = new Thickness(6),
                    IsChecked = code == _lang,
                };
                // A language change re-translates at once, including the step rail and any error
                // texts already shown.
                tile.Checked += (s, e) => { _lang = (string)((RadioButton)s).Tag; ApplyLanguage(); };
                // A double-click acts as Next, but only while the language page is showing.
                tile.MouseDoubleClick += (s, e) => { if (_page == Page.Language) OnNext(s, e); };
                LangGrid.Children.Add(tile);
            }
        }

        /// <summary>
        /// Writes every fixed text in the current language, upper-casing the titles. It finishes
        /// with UpdateOptions, UpdateChrome and UpdateErrorTexts, whose texts also depend on state;
        /// UpdateOptions also queries free space again.
        /// </summary>
        private void ApplyLanguage()
        {
            Title = S("window");
            Tagline.Text = S("tagline");
            PreviewText.Text = Upper(S("preview"));
            MinButton.ToolTip = S("btn.minimize");
            CloseButton.ToolTip = S("btn.close");

            LangEyebrow.Text = StepLabel(1);
            LangTitle.Text = Upper(S("lang.title"));
            LangSub.Text = S("lang.sub");

            TermsEyebrow.Text = StepLabel(2);
            TermsTitle.Text = Upper(S("terms.title"));
            TermsSub.Text = S("terms.sub");
            TermsBody.Text = S("terms.body");
            TermsUpdate.Text = S("terms.update");
            TermsLink.Content = S("terms.linkTerms");
            PrivacyLink.Content = S("terms.linkPrivacy");
            AcceptText.Text = S("terms.accept");

            OptEyebrow.Text = StepLabel(3);
            OptTitle.Text = Upper(S("options.title"));
            FolderLabel.Text = S("options.folder");
            ChangeButton.Content = S("options.change");
            ExistingText.Text = S("options.existing");
            DesktopTitle.Text = S("options.desktop");
            DesktopSub.Text = S("options.desktopSub");
            LaunchTitle.Text = S("options.launch");
            LaunchSub.Text = S("options.launchSub");

            InstEyebrow.Text = StepLabel(4);
            InstTitle.Text = Upper(S("install.title"));
            InstHint.Text = S("install.hint");

            DoneTitle.Text = Upper(S("done.title"));

            ErrTitle.Text = Upper(S("error.title"));

            UpdateOptions();
            UpdateChrome();
            UpdateErrorTexts();
        }

        /// <summary>
        /// For n = 3, formats "stepOf" with 3 and 4 and upper-cases the result.
        /// </summary>
        private string StepLabel(int n) => Upper(Strings.Format(_lang, "stepOf", n, StepCount));

        private void ShowPage(Page page)
        {
            _page = page;
            PageLanguage.Visibility = page == Page.Language ? Visibility.Visible : Visibility.Collapsed;
            PageTerms.Visibility = page == Page.Terms ? Visibility.Visible : Visibility.Collapsed;
            PageOptions.Visibility = page == Page.Options ? Visibility.Visible : Visibility.Collapsed;
            PageInstall.Visibility = page == Page.Install ? Visibility.Visible : Visibility.Collapsed;
            PageDone.Visibility = page == Page.Done ? Visibility.Visible : Visibility.Collapsed;
            PageError.Visibility = page == Page.Error ? Visibility.Visible : Visibility.Collapsed;

            // Arriving on Options refreshes the folder, space line, existing-install note and the
            // Next state.
            if (page == Page.Options) UpdateOptions();
            UpdateChrome();

            // A calm arrival - short, light, never bouncy
            var panel = new FrameworkElement[] { PageLanguage, PageTerms, PageOptions, PageInstall, PageDone, PageError }.First(p => p.Visibility == Visibility.Visible);
            // The toggles above leave exactly one panel visible, so First always finds it; that
            // panel fades in over 220 ms while sliding 14 px into place over 260 ms.
            panel.BeginAnimation(OpacityProperty, new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(220)));
            var slide = new TranslateTransform();
            panel.RenderTransform = slide;
            slide.BeginAnimation(TranslateTransform.XProperty, new DoubleAnimation(14, 0, TimeSpan.FromMilliseconds(260))
            {
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut },
            });
        }

        /// <summary>
        /// Sets Back and Next for _page. Every branch sets Next's label and enabled state, so
        /// nothing is left over from the previous page.
        /// </summary>
        private void UpdateChrome()
        {
            BuildSteps();
            switch (_page)
            {
                case Page.Language:
                    BackButton.Visibility = Visibility.Hidden;
                    NextButton.Content = Upper(S("btn.next"));
                    NextButton.IsEnabled = true;
                    break;
                case Page.Terms:
                    BackButton.Visibility = Visibility.Visible;
                    BackButton.Content = S("btn.back");
                    NextButton.Content = Upper(S("btn.next"));
                    // Next on Terms follows the checkbox here; OnAcceptChanged keeps it in step
                    // afterwards.
                    NextButton.IsEnabled = AcceptCheck.IsChecked == true;
                    break;
                case Page.Options:
                    BackButton.Visibility = Visibility.Visible;
                    BackButton.Content = S("btn.back");
                    NextButton.Content = Upper(S("btn.install"));
                    NextButton.IsEnabled = CanInstall();
                    break;
                case Page.Install:
                    BackButton.Visibility = Visibility.Hidden;
                    NextButton.Content = Upper(S("btn.install"));
                    NextButton.IsEnabled = false;
                    // Install is the only case that hides Next; the line after the switch makes it
                    // visible again on every other page.
                    NextButton.Visibility = Visibility.Hidden;
                    break;
                case Page.Done:
                    BackButton.Visibility = Visibility.Hidden;
                    NextButton.Visibility = Visibility.Visible;
                    // The label and subtitle follow the launch switch as it is when the Done page
                    // is drawn.
                    NextButton.Content = Upper(S(WantsLaunch ? "btn.play" : "btn.close"));
                    NextButton.IsEnabled = true;
                    DoneSub.Text = S(WantsLaunch ? "done.subLaunch" : "done.sub");
                    break;
                case Page.Error:
                    BackButton.Visibility = Visibility.Visible;
                    BackButton.Content = S("btn.back");
                    NextButton.Visibility = Visibility.Visible;
                    NextButton.Content = Upper(S("btn.retry"));
                    NextButton.IsEnabled = true;
                    break;
            }
            if (_page != Page.Install) NextButton.Visibility = Visibility.Visible;

            // Pairs with the Closing handler so that the close button looks inert during the
            // install.
            CloseButton.IsEnabled = !_installing;
        }

        private bool WantsLaunch => LaunchSwitch.IsChecked == true;

        /// <summary>Hairline stations with filled brass dots for the way already travelled.</summary>
        private void BuildSteps()
        {
            // The rail is rebuilt from scratch on each call, so it always matches the page and
            // language.
            Steps.Children.Clear();
            string[] keys = { "step.language", "step.terms", "step.options", "step.install" };
            // Language maps to 0, Terms to 1, Options to 2, Install and Error to 3, and Done to 4;
            // with 4, every station counts as done and shows a check mark.
            int idx = _page == Page.Language ? 0 : _page == Page.Terms ? 1 : _page == Page.Options ? 2 : _page == Page.Done ? 4 : 3;

            var brass = (Brush)FindResource("AccentBrush");
            for (int i = 0; i < keys.Length; i++)
            {
                // On Options idx is 2, so stations 0 and 1 are done, station 2 is current and
                // station 3 is still pending.
                bool done = i < idx, current = i == idx;
                var row = new Grid { Margin = new Thickness(0, i == 0 ? 0 : 4, 0, 0) };
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                var dot = new Grid { Width = 26, Height = 26 };
                dot.Children.Add(new Ellipse
                {
                    StrokeThickness = 1.5,
                    Stroke = done || current ? brass : (Brush)FindResource("Line2Brush"),
                    Fill = done ? brass : current ? (Brush)FindResource("AccentSoftBrush") : (Brush)FindResource("Bg1Brush"),
                });
                // Only the current station gets the soft accent glow around its ring.
                if (current)
                {
                    // The brass beat: a gentle glow presence, not a strobe
                    ((Ellipse)dot.Children[0]).Effect = new DropShadowEffect
                    {
                        Color = (Color)FindResource("Accent"), BlurRadius = 14, ShadowDepth = 0, Opacity = 0.6,
                    };
                }
                if (done)
                {
                    // Done stations draw a check mark inside the 26×26 dot instead of a number.
                    dot.Children.Add(new System.Windows.Shapes.Path
                    {
                        Data = Geometry.Parse("M8,13.5 L11.4,16.6 L18,9.6"),
                        Stroke = (Brush)FindResource("Bg0Brush"),
                        StrokeThickness = 2.2,
                        StrokeStartLineCap = PenLineCap.Round,
                        StrokeEndLineCap = PenLineCap.Round,
                        StrokeLineJoin = PenLineJoin.Round,
                    });
                }
                else
                {
                    // Pending and current stations show their 1-based number.
                    dot.Children.Add(new TextBlock
                    {
                        Text = (i + 1).ToString(CultureInfo.InvariantCulture),
                        FontFamily = (FontFamily)FindResource("Sans"),
                        FontWeight = FontWeights.Bold,
                        FontSize = 11.5,
                        Foreground = current ? brass : (Brush)FindResource("Text3Brush"),
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center,
                    });
                }
                row.Children.Add(dot);

                var label = new TextBlock
                {
                    Text = S(keys[i]),
                    FontFamily = (FontFamily)FindResource("Sans"),
                    FontWeight = current ? FontWeights.Bold : FontWeights.SemiBold,
                    FontSize = 13.5,
                    Foreground = current ? (Brush)FindResource("Text0Brush") : done ? (Brush)FindResource("Text1Brush") : (Brush)FindResource("Text3Brush"),
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(12, 0, 0, 0),
                };
                Grid.SetColumn(label, 1);
                row.Children.Add(label);

                Steps.Children.Add(row);
                // A connector runs between stations but not after the last one, and it is filled
                // in accent colour once the station above is done; a left margin of 12.25 centres
                // the 1.5-wide line under the 26-wide dot (13 − 0.75).
                if (i < keys.Length - 1)
                {
                    Steps.Children.Add(new System.Windows.Shapes.Rectangle
                    {
                        Width = 1.5,
                        Height = 12,
                        Fill = done ? brass : (Brush)FindResource("Line2Brush"),
                        HorizontalAlignment = HorizontalAlignment.Left,
                        Margin = new Thickness(12.25, 4, 0, 0),
                    });
                }
            }
        }

        // ------------------------------------------------------------------ options page ----

        private void UpdateOptions()
        {
            // Refreshes everything on the options page that depends on the folder.
            FolderText.Text = _installDir;
            FolderText.ToolTip = _installDir;

            // Free space is asked again on each call, so a newly picked drive shows its own
            // figure.
            _free = InstallEnvironment.FreeBytes(_installDir);
            long need = Product.InstallBytes;
            // The size line reads needed space, then free space if known, joined by a middle dot.
            string space = Strings.Format(_lang, "options.needed", Strings.Size(_lang, need));
            if (_free is { } freeBytes)
                space += "   ·   " + Strings.Format(_lang, "options.free", Strings.Size(_lang, freeBytes));

            // Priority order: an unwritable folder beats low space, and low space beats the plain
            // size line.
            if (_folderError is not null)
            {
                SpaceText.Text = S(_folderError);
                SpaceText.Foreground = (Brush)FindResource("DangerBrush");
            }
            else if (LowSpace)
            {
                SpaceText.Text = space + "   ·   " + S("options.lowSpace");
                SpaceText.Foreground = (Brush)FindResource("WarnBrush");
            }
            else
            {
                SpaceText.Text = space;
                SpaceText.Foreground = (Brush)FindResource("Text2Brush");
            }

            // An update is an update, not a second copy beside the first
            ExistingNote.Visibility = _existingDir is not null &&
                string.Equals(_existingDir.TrimEnd('\\'), _installDir.TrimEnd('\\'), StringComparison.OrdinalIgnoreCase)
                ? Visibility.Visible : Visibility.Collapsed;

            // Next is only touched while Options is the current page, so a language change made
            // elsewhere leaves other pages' buttons alone.
            if (_page == Page.Options) NextButton.IsEnabled = CanInstall();
        }

        /// <summary>
        /// True only if free space is known, there is no previous install, and the space is below
        /// the need plus 50 MiB; for a 1 GiB need, fewer than 1 GiB + 52,428,800 bytes free trips
        /// it.
        /// </summary>
        private bool LowSpace =>
            _free is { } freeBytes && _existingDir is null && freeBytes < Product.InstallBytes + 50L * 1024 * 1024;

        /// <summary>
        /// Used both to enable Next and to guard OnNext, so the two cannot disagree.
        /// </summary>
        private bool CanInstall() => _folderError is null && !LowSpace;

        private void OnChangeFolder(object sender, RoutedEventArgs e)
        {
            // A null pick means the dialog was cancelled, and nothing changes.
            string? picked = FolderPicker.Pick(new WindowInteropHelper(this).Handle, S("options.pick"), _installDir);
            if (picked is null) return;

            // If the write test fails, _installDir keeps the previous folder and only the error
            // key is set, so the folder text still shows the old path.
            var normalized = InstallEnvironment.NormalizeChosen(picked);
            if (InstallEnvironment.CanWrite(normalized))
            {
                _installDir = normalized;
                _folderError = null;
            }
            else
            {
                _folderError = "options.notWritable";
            }
            UpdateOptions();
            if (_folderError is not null) NextButton.IsEnabled = false;
        }

        private void OnAcceptChanged(object sender, RoutedEventArgs e)
        {
            // Only the terms page reacts to the checkbox; on other pages Next stays as
            // UpdateChrome left it.
            if (_page == Page.Terms) NextButton.IsEnabled = AcceptCheck.IsChecked == true;
        }

        private void OnOpenTerms(object sender, RoutedEventArgs e)
            => InstallEnvironment.OpenUrl(Product.TermsUrl);

        private void OnOpenPrivacy(object sender, RoutedEventArgs e)
            => InstallEnvironment.OpenUrl(Product.PrivacyUrl);

        // ----------------------------------------------------------------- wizard nav ----

        private void OnNext(object sender, RoutedEventArgs e)
        {
            switch (_page)
            {
                case Page.Language: ShowPage(Page.Terms); break;
                // Terms and Options check their conditions again here instead of relying on the
                // button's enabled state alone.
                case Page.Terms: if (AcceptCheck.IsChecked == true) ShowPage(Page.Options); break;
                case Page.Options: if (CanInstall()) StartInstall(); break;
                // Retry runs again with the same folder and switches.
                case Page.Error: StartInstall(); break;
                case Page.Done:
                    // A failed launch is only logged; the window closes either way.
                    if (WantsLaunch && !_demo)
                    {
                        try { InstallEnvironment.Launch(_installDir); }
                        catch (Exception ex) { App.Log("launch " + ex.Message); }
                    }
                    Close();
                    break;
            }
        }

        /// <summary>
        /// Install and Done have no way back. Error returns to Options so that the folder can be
        /// changed before a retry.
        /// </summary>
        private void OnBack(object sender, RoutedEventArgs e)
        {
            switch (_page)
            {
                case Page.Terms: ShowPage(Page.Language); break;
                case Page.Options: ShowPage(Page.Terms); break;
                case Page.Error: ShowPage(Page.Options); break;
            }
        }

        // --------------------------------------------------------------- window chrome ----

        private void OnDrag(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, so other states return early.
            if (e.ButtonState != MouseButtonState.Pressed) return;
            // Buttons keep their own clicks
            if (e.OriginalSource is FrameworkElement fe && fe.TemplatedParent is not Button) DragMove();
        }

        private void OnMinimize(object sender, RoutedEventArgs e) => WindowState = WindowState.Minimized;
        /// <summary>
        /// Closing is refused while the install runs, matching the Closing handler.
        /// </summary>
        private void OnClose(object sender, RoutedEventArgs e) { if (!_installing) Close(); }

        // -------------------------------------------------------------------- install ----

        private async void StartInstall()
        {
            // Set before the first await, so closing is blocked for the whole run.
            _installing = true;
            // A non-animated call applies even below _shown, which resets the bar to zero after an
            // earlier failed run.
            SetProgress(0, InstallPhase.Prepare, animate: false);
            ShowPage(Page.Install);

            var runner = new InstallRunner(App.Log);
            // A Progress created on the UI thread posts its callbacks back to that thread, so
            // SetProgress touches the controls there.
            var progress = new Progress<InstallProgress>(p =>
            {
                SetProgress(p.Fraction, p.Phase, animate: true);
            });

            App.Log("install dir=" + _installDir + " desktop=" + DesktopSwitch.IsChecked + " lang=" + _lang + (_demo ? " (demo)" : ""));
            InstallResult result = await runner.RunAsync(
                new InstallOptions { Directory = _installDir, DesktopShortcut = DesktopSwitch.IsChecked == true },
                progress, _demo);

            // Cleared before the final pause, so the window can be closed again while the full bar
            // is shown.
            _installing = false;
            if (result.Outcome == InstallOutcome.Success)
            {
                if (!_demo)
                {
                    // The language choice is written only after a real success; a failure here is
                    // logged and does not turn success into an error.
                    try { InstallEnvironment.WriteLanguageChoice(_lang); }
                    catch (Exception ex) { App.Log("choice " + ex.Message); }
                }
                SetProgress(1, InstallPhase.Finish, animate: true);
                await Task.Delay(450);                      // let the full bar be seen once
                ShowPage(Page.Done);
            }
            else
            {
                // The result is kept so that UpdateErrorTexts can translate it again after a
                // language change.
                _lastError = result;
                UpdateErrorTexts();
                ShowPage(Page.Error);
            }
        }

        private void UpdateErrorTexts()
        {
            if (_lastError is null) return;
            // The launcher-running outcome gets its own message; every other failure shares the
            // generic one.
            ErrText.Text = S(_lastError.Outcome == InstallOutcome.LauncherRunning ? "error.running" : "error.generic");
            // The code line is followed by the log file path, and both are omitted when the result
            // carries no code.
            ErrCode.Text = _lastError.Code is null ? "" : Strings.Format(_lang, "error.code", _lastError.Code) + Environment.NewLine + App.LogFile;
        }

        private void SetProgress(double fraction, InstallPhase phase, bool animate)
        {
            // Clamps the fraction to 0..1, so 1.2 draws as 1 and −0.1 as 0.
            fraction = Math.Max(0, Math.Min(1, fraction));
            // With 0.62 shown, an animated 0.55 is ignored; non-animated calls always apply and
            // reset _shown.
            if (animate && fraction < _shown) return;       // numbers only go up
            _shown = fraction;

            // Floors the value, so 0.999 reads 99% and 100% appears only once the fraction reaches
            // 1.
            Percent.Text = ((int)Math.Floor(fraction * 100)).ToString(CultureInfo.InvariantCulture) + "%";
            // An honest sentence per phase
            InstStatus.Text = S(phase switch
            {
                InstallPhase.Finish => "install.finish",
                InstallPhase.Prepare => "install.prepare",
                _ => "install.copy",
            });

            // The bar's width is the same share of the track's current width.
            double target = Math.Max(0, Track.ActualWidth * fraction);
            // Before layout the track width is 0, so animating makes no sense; the running
            // animation is cleared first because it would otherwise override the local Width.
            if (!animate || Track.ActualWidth <= 0)
            {
                Bar.BeginAnimation(FrameworkElement.WidthProperty, null);
                Bar.Width = target;
                return;
            }
            // Where it is, not how fast - a steady climb, no strobe
            Bar.BeginAnimation(FrameworkElement.WidthProperty, new DoubleAnimation(target, TimeSpan.FromMilliseconds(320))
            {
                EasingFunction = new QuadraticEase(),
            });
        }

        // --------------------------------------------------------------- gallery mode ----

        /// <summary>
        /// Renders every language × every page to PNG and exits. Offscreen placement keeps the
        /// user's screen untouched while it runs.
        /// </summary>
        public void RunSnapshots(string dir)
        {
            // Offscreen at −20000 and shown without activation, so the window neither appears nor
            // takes focus while it renders.
            Directory.CreateDirectory(dir);
            Left = Top = -20000;
            ShowActivated = false;
            Show();

            foreach (string lang in Strings.Languages)
            {
                _lang = lang;
                // Checking the matching tile also fires its Checked handler, which sets _lang and
                // applies the language a second time.
                foreach (RadioButton tile in LangGrid.Children) tile.IsChecked = (string)tile.Tag == lang;
                ApplyLanguage();

                Snap(dir, lang, "1-sprache", () => ShowPage(Page.Language));
                Snap(dir, lang, "1b-gedrueckt", () =>
                {
                    ShowPage(Page.Language);
                    // Captures the Next button in its pressed look for one shot, then the
                    // following line releases it before the other pages.
                    Press(NextButton, true);
                });
                Press(NextButton, false);
                Snap(dir, lang, "2-bedingungen", () => { AcceptCheck.IsChecked = false; ShowPage(Page.Terms); });
                Snap(dir, lang, "2b-bedingungen-ok", () => { AcceptCheck.IsChecked = true; ShowPage(Page.Terms); });
                Snap(dir, lang, "3-optionen", () => ShowPage(Page.Options));
                Snap(dir, lang, "4-installation", () =>
                {
                    ShowPage(Page.Install);
                    // Layout runs first so Track has a real width and the bar is drawn at 62%
                    // instead of zero.
                    UpdateLayout();
                    _shown = 0;
                    SetProgress(0.62, InstallPhase.Unpack, animate: false);
                });
                Snap(dir, lang, "5-fertig", () => ShowPage(Page.Done));
                Snap(dir, lang, "6-fehler", () =>
                {
                    // A made-up failure with a code, so that the error page shows both the message
                    // and the code line.
                    _lastError = new InstallResult { Outcome = InstallOutcome.Failed, Code = "S-22" };
                    UpdateErrorTexts();
                    ShowPage(Page.Error);
                });
            }

            // Ends the application once every language and page has been written.
            Application.Current.Shutdown(0);
        }

        /// <summary>
        /// Calls ButtonBase's non-public SetIsPressed through reflection; the null-forgiving
        /// operator assumes the method exists.
        /// </summary>
        private static void Press(ButtonBase b, bool pressed) =>
            typeof(ButtonBase).GetMethod("SetIsPressed", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(b, new object[] { pressed });

        /// <summary>
        /// Runs the page setup, freezes the panels in their final state, waits for rendering to
        /// settle, and writes one PNG.
        /// </summary>
        private void Snap(string dir, string lang, string name, Action setup)
        {
            setup();
            // Show the settled state: panels sit at identity, no arrival slide or fade mid-flight
            foreach (var p in new FrameworkElement[] { PageLanguage, PageTerms, PageOptions, PageInstall, PageDone, PageError })
            {
                // Removing the animation is what lets the local Opacity of 1 take effect.
                p.BeginAnimation(OpacityProperty, null);
                p.Opacity = 1;
                p.RenderTransform = Transform.Identity;
            }
            UpdateLayout();
            // Let effects and the WPF blur settle before the pixels are taken
            Dispatcher.Invoke(() => { }, System.Windows.Threading.DispatcherPriority.ApplicationIdle);

            // 1.5× for crisp text
            var rtb = new RenderTargetBitmap((int)(Frame.ActualWidth * 1.5), (int)(Frame.ActualHeight * 1.5), 144, 144, PixelFormats.Pbgra32);
            // 144 DPI is 1.5 times the 96 DPI base, so the larger bitmap holds the whole frame at
            // a higher resolution instead of cropping it.
            rtb.Render(Frame);
            var enc = new PngBitmapEncoder();
            enc.Frames.Add(BitmapFrame.Create(rtb));
            // Files are named language-page.png, and File.Create overwrites any earlier snapshot
            // of the same name.
            using var file = File.Create(System.IO.Path.Combine(dir, lang + "-" + name + ".png"));
            enc.Save(file);
        }

    }
}
