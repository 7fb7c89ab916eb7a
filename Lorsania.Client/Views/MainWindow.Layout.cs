namespace Lorsania.Client.Views {
    using System;
    using Avalonia;
    using Avalonia.Controls;
    using Avalonia.Controls.Documents;
    using Avalonia.Controls.Primitives;
    using Avalonia.Controls.Shapes;
    using Avalonia.Controls.Templates;
    using Avalonia.Data;
    using Avalonia.Data.Converters;
    using Avalonia.Input;
    using Avalonia.Layout;
    using Avalonia.Media;
    using Avalonia.Media.Immutable;
    using Avalonia.Platform;
    using Lorsania.Client.Localization;
    using Lorsania.Client.Models;
    using Lorsania.Client.ViewModels;
    using Lorsania.Shared;


    /// <summary>
    /// The main window's controls, built in code: header, status bar, action bar and the case,
    /// session and artifact cards.
    /// </summary>
    public partial class MainWindow : Window {
        /// <summary>
        /// A comma-separated family list: the first installed font is used, with the generic
        /// monospace family last.
        /// </summary>
        private static readonly FontFamily MonoFont = new FontFamily("Cascadia Mono,Consolas,monospace");
        /// <summary>
        /// Immutable brushes can be shared by every control that uses them.
        /// </summary>
        private static readonly IBrush TransparentBrush = new ImmutableSolidColorBrush(Colors.Transparent);
        private static readonly IBrush WhiteBrush = new ImmutableSolidColorBrush(Colors.White);

        /// <summary>
        /// Builds the whole window in code. Every binding here without a Source resolves against
        /// the window's DataContext, so that object must expose the paths named in these methods.
        /// </summary>
        private static void Build(IServiceProvider provider, MainWindow target) {
            Localize(target, TitleProperty, "Main_Title", provider);
            // The icon must be built into the assembly as an Avalonia resource; AssetLoader.Open
            // throws if the URI finds nothing.
            target.Icon = new WindowIcon(AssetLoader.Open(new Uri("avares://Lorsania.Client/Assets/icon.ico")));
            target.Width = 760;
            target.Height = 700;
            target.MinHeight = 600;
            target.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            // Bound to a resource rather than set, so the background follows theme changes.
            BindResource(target, TemplatedControl.BackgroundProperty, "AppBg");

            var rootPanel = new DockPanel { Margin = new Thickness(24, 24, 24, 24) };
            target.Content = new Grid { Children = { rootPanel } };

            // Children are added in docking order: the header and status bar stack at the top, the
            // action bar takes the bottom, and the content, added last, fills what remains. If the
            // action bar came after the content, the content would take its space.
            rootPanel.Children.Add(BuildHeader(provider));
            rootPanel.Children.Add(BuildStatusBar());
            rootPanel.Children.Add(BuildActionBar(provider));
            rootPanel.Children.Add(BuildContent(provider));
        }

        private static Control BuildHeader(IServiceProvider provider) {
            // The brand takes the free width; the account column sizes to its content.
            var header = new Grid {
                Margin = new Thickness(0, 0, 0, 14),
                ColumnDefinitions = new ColumnDefinitions("*,Auto")
            };
            DockPanel.SetDock(header, Dock.Top);

            var logo = new Image {
                Height = 44,
                HorizontalAlignment = HorizontalAlignment.Left,
                Stretch = Stretch.Uniform,
                Margin = new Thickness(0, 0, 0, 10)
            };
            BindResource(logo, Image.SourceProperty, "LogoImage");

            var subtitle = new TextBlock { FontSize = 12, Margin = new Thickness(0, 2, 0, 0) };
            Localize(subtitle, TextBlock.TextProperty, "Main_Subtitle", provider);
            BindResource(subtitle, TextBlock.ForegroundProperty, "TextMuted");

            var brand = new StackPanel { Children = { logo, subtitle } };
            Grid.SetColumn(brand, 0);
            header.Children.Add(brand);

            var languageButton = new Button();
            languageButton.Classes.Add("lang-pill");
            Localize(languageButton, ToolTip.TipProperty, "Lang_Tip", provider);
            languageButton.VerticalAlignment = VerticalAlignment.Center;

            // Opens below the button with the right edges aligned, since the button sits at the
            // window's right edge.
            var languageMenu = new MenuFlyout { Placement = PlacementMode.BottomEdgeAlignedRight };
            languageMenu.Items.Add(LanguageItem("AutoLabel", "SetAutoCommand"));
            languageMenu.Items.Add(LanguageItem("SpanishLabel", "SetSpanishCommand"));
            languageMenu.Items.Add(LanguageItem("EnglishLabel", "SetEnglishCommand"));
            languageButton.Flyout = languageMenu;

            // The path is drawn in a 24-unit box and spans 3 to 21 on both axes. Uniform stretch
            // scales that 18-unit span to 13 px, a factor of about 0.72.
            var globe = new Path {
                Data = Geometry.Parse("M12,3 A9,9 0 1 1 12,21 A9,9 0 1 1 12,3 Z M3,12 L21,12 M12,3 A14,14 0 0 1 12,21 M12,3 A14,14 0 0 0 12,21"),
                StrokeThickness = 2,
                Width = 13,
                Height = 13,
                Stretch = Stretch.Uniform,
                VerticalAlignment = VerticalAlignment.Center
            };
            BindResource(globe, Shape.StrokeProperty, "TextSecondary");

            var languageCode = new TextBlock {
                FontSize = 11,
                FontWeight = FontWeight.Bold,
                VerticalAlignment = VerticalAlignment.Center
            };
            // Reads the current language code from the window's DataContext, not from the switcher
            // that the menu items use.
            languageCode.Bind(TextBlock.TextProperty, new Binding("Language.Code"));

            languageButton.Content = new StackPanel {
                Orientation = Orientation.Horizontal,
                Spacing = 5,
                Children = { globe, languageCode }
            };

            var toolbar = new StackPanel {
                Orientation = Orientation.Horizontal,
                Spacing = 10,
                HorizontalAlignment = HorizontalAlignment.Right,
                Children = {
                    languageButton,
                    new ThemeButton { VerticalAlignment = VerticalAlignment.Center }
                }
            };

            var user = new TextBlock { FontSize = 11, HorizontalAlignment = HorizontalAlignment.Right };
            user.Bind(TextBlock.TextProperty, new Binding("UserDisplay"));
            BindResource(user, TextBlock.ForegroundProperty, "TextSecondary");

            var pendingText = new TextBlock();
            pendingText.Bind(TextBlock.TextProperty, new Binding("PendingSyncText"));

            // The label is the view model's PendingSyncText rather than a localized key. The link
            // shows only while HasPendingSync is true.
            var syncButton = LinkButton("LinkText");
            syncButton.Bind(Button.CommandProperty, new Binding("SyncPendingSessionsCommand"));
            syncButton.Bind(Visual.IsVisibleProperty, new Binding("HasPendingSync"));
            syncButton.Content = pendingText;

            var signOutButton = LinkButton("DangerText");
            Localize(signOutButton, ContentControl.ContentProperty, "Main_SignOut", provider);
            signOutButton.Bind(Button.CommandProperty, new Binding("LogoutCommand"));

            var account = new StackPanel {
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Right,
                Spacing = 4,
                Children = { toolbar, user, syncButton, signOutButton }
            };
            Grid.SetColumn(account, 1);
            header.Children.Add(account);

            return header;
        }

        private static Control BuildStatusBar() {
            var statusText = new TextBlock {
                Foreground = WhiteBrush,
                FontSize = 12,
                TextWrapping = TextWrapping.Wrap
            };
            statusText.Bind(TextBlock.TextProperty, new Binding("StatusText"));

            var status = new Border {
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(14, 9, 14, 9),
                Margin = new Thickness(0, 0, 0, 16),
                Child = statusText
            };
            DockPanel.SetDock(status, Dock.Top);
            // The bar's colour comes from StatusColor in the view model, while the text stays
            // white.
            status.Bind(Border.BackgroundProperty, new Binding("StatusColor"));
            return status;
        }

        private static Control BuildActionBar(IServiceProvider provider) {
            // Fixed colours instead of theme resources, so this button looks the same in every
            // theme.
            var startButton = new Button {
                Background = new ImmutableSolidColorBrush(0xFF166534),
                Foreground = WhiteBrush,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Center,
                Padding = new Thickness(0, 10, 0, 10),
                CornerRadius = new CornerRadius(6)
            };
            Grid.SetColumn(startButton, 0);
            Localize(startButton, ContentControl.ContentProperty, "Main_StartSession", provider);
            startButton.Bind(Button.CommandProperty, new Binding("StartSessionCommand"));

            var addButton = new Button {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Center,
                Padding = new Thickness(0, 10, 0, 10),
                CornerRadius = new CornerRadius(6)
            };
            Grid.SetColumn(addButton, 2);
            Localize(addButton, ContentControl.ContentProperty, "Main_AddArtifact", provider);
            addButton.Bind(Button.CommandProperty, new Binding("AddArtifactCommand"));
            // The primary class leaves this button's look to styles, unlike the start button's
            // fixed colours.
            addButton.Classes.Add("primary");

            var actions = Card();
            DockPanel.SetDock(actions, Dock.Bottom);
            actions.Margin = new Thickness(0, 12, 0, 0);
            // Two equal star columns around a 12 px gap. At the default 760 px width, 760 - 48
            // window margin - 2 border - 32 padding = 678. Less the 12 px gap that is 666, so each
            // button is 333 px wide.
            actions.Child = new Grid {
                ColumnDefinitions = new ColumnDefinitions("*,12,*"),
                Children = { startButton, addButton }
            };
            return actions;
        }

        private static Control BuildContent(IServiceProvider provider) {
            // Rows 0, 2 and 4 hold the case, session and artifacts cards; rows 1 and 3 are 12 px
            // gaps. Only the artifacts row is star-sized, so it alone grows and shrinks with the
            // window.
            var content = new Grid { RowDefinitions = new RowDefinitions("Auto,12,Auto,12,*") };
            // As the last child of the root panel it fills the remaining space, whatever its Dock
            // value.
            DockPanel.SetDock(content, Dock.Top);

            content.Children.Add(BuildCaseCard(provider));
            content.Children.Add(BuildSessionCard(provider));
            content.Children.Add(BuildArtifactsCard(provider));
            return content;
        }

        private static Control BuildCaseCard(IServiceProvider provider) {
            var caseLabel = new TextBlock { FontSize = 12 };
            Localize(caseLabel, TextBlock.TextProperty, "Main_Case", provider);
            BindResource(caseLabel, TextBlock.ForegroundProperty, "TextMuted");

            var caseSelector = new ComboBox {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                ItemTemplate = CaseTemplate()
            };
            caseSelector.Bind(ItemsControl.ItemsSourceProperty, new Binding("Cases"));
            // SelectedItem binds two-way by default, so picking a case writes SelectedCase back.
            caseSelector.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("SelectedCase"));
            Localize(caseSelector, ComboBox.PlaceholderTextProperty, "Main_SelectCase", provider);

            var caseColumn = new StackPanel { Spacing = 4, Children = { caseLabel, caseSelector } };
            Grid.SetColumn(caseColumn, 0);

            // Bottom alignment lines the link up with the combo box rather than with its label.
            var newCaseButton = new Button {
                VerticalAlignment = VerticalAlignment.Bottom,
                Background = TransparentBrush,
                BorderThickness = new Thickness(0),
                Margin = new Thickness(12, 0, 0, 0),
                Cursor = new Cursor(StandardCursorType.Hand)
            };
            Grid.SetColumn(newCaseButton, 1);
            Localize(newCaseButton, ContentControl.ContentProperty, "Main_NewCase", provider);
            newCaseButton.Bind(Button.CommandProperty, new Binding("ToggleNewCaseFormCommand"));
            BindResource(newCaseButton, TemplatedControl.ForegroundProperty, "LinkText");

            var casePicker = new Grid {
                ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                Children = { caseColumn, newCaseButton }
            };

            var nameBox = new TextBox();
            Localize(nameBox, TextBox.WatermarkProperty, "Main_CaseNameHint", provider);
            // TextBox.Text binds two-way by default, so typing updates NewCaseName; the same holds
            // for the description box.
            nameBox.Bind(TextBox.TextProperty, new Binding("NewCaseName"));

            var descriptionBox = new TextBox();
            Localize(descriptionBox, TextBox.WatermarkProperty, "Main_CaseDescHint", provider);
            descriptionBox.Bind(TextBox.TextProperty, new Binding("NewCaseDescription"));

            var errorText = new TextBlock { FontSize = 11 };
            errorText.Bind(TextBlock.TextProperty, new Binding("NewCaseError"));
            BindResource(errorText, TextBlock.ForegroundProperty, "DangerText");
            // Visibility tests only for null, so an empty message still shows the row and takes
            // its spacing.
            errorText.Bind(Visual.IsVisibleProperty, new Binding("NewCaseError") {
                Converter = ObjectConverters.IsNotNull
            });

            var createButton = new Button {
                Padding = new Thickness(12, 6, 12, 6),
                CornerRadius = new CornerRadius(6),
                HorizontalAlignment = HorizontalAlignment.Left
            };
            Localize(createButton, ContentControl.ContentProperty, "Main_CreateCase", provider);
            createButton.Bind(Button.CommandProperty, new Binding("CreateCaseCommand"));
            createButton.Classes.Add("primary");

            var cancelButton = new Button {
                Background = TransparentBrush,
                BorderThickness = new Thickness(1),
                Padding = new Thickness(12, 6, 12, 6),
                CornerRadius = new CornerRadius(6),
                HorizontalAlignment = HorizontalAlignment.Left
            };
            Localize(cancelButton, ContentControl.ContentProperty, "Main_Cancel", provider);
            // Cancel runs the same toggle command as the New case link above.
            cancelButton.Bind(Button.CommandProperty, new Binding("ToggleNewCaseFormCommand"));
            BindResource(cancelButton, TemplatedControl.ForegroundProperty, "TextSecondary");
            BindResource(cancelButton, TemplatedControl.BorderBrushProperty, "BorderBrushSoft");

            var form = new StackPanel {
                Spacing = 8,
                Children = {
                    nameBox,
                    descriptionBox,
                    errorText,
                    new StackPanel {
                        Orientation = Orientation.Horizontal,
                        Spacing = 8,
                        Children = { createButton, cancelButton }
                    }
                }
            };
            form.Bind(Visual.IsVisibleProperty, new Binding("ShowNewCaseForm"));

            var caseCard = Card();
            Grid.SetRow(caseCard, 0);
            // While a session is active, the whole card is disabled, picker and new-case form
            // included, so the case cannot be changed from here mid-session.
            caseCard.Bind(InputElement.IsEnabledProperty, new Binding("!SessionActive"));
            caseCard.Child = new StackPanel { Spacing = 10, Children = { casePicker, form } };
            return caseCard;
        }

        private static Control BuildSessionCard(IServiceProvider provider) {
            var sessionLabel = new TextBlock { FontSize = 12 };
            Localize(sessionLabel, TextBlock.TextProperty, "Main_Session", provider);
            BindResource(sessionLabel, TextBlock.ForegroundProperty, "TextMuted");

            var sessionId = new TextBlock { FontFamily = MonoFont, FontSize = 12 };
            // FallbackValue applies only when the binding cannot resolve, for instance before a
            // DataContext is set. A null SessionIdDisplay gives empty text, not the dash.
            sessionId.Bind(TextBlock.TextProperty, new Binding("SessionIdDisplay") { FallbackValue = "—" });
            BindResource(sessionId, TextBlock.ForegroundProperty, "TextSecondary");

            var hashLabel = new TextBlock { FontSize = 11 };
            Localize(hashLabel, TextBlock.TextProperty, "Main_VideoHash", provider);
            BindResource(hashLabel, TextBlock.ForegroundProperty, "TextMuted");

            // Long hashes stay on one line, cut with an ellipsis at 420 px; the full value remains
            // in VideoHashDisplay.
            var hashValue = new TextBlock {
                FontFamily = MonoFont,
                FontSize = 11,
                TextTrimming = TextTrimming.CharacterEllipsis,
                MaxWidth = 420
            };
            hashValue.Bind(TextBlock.TextProperty, new Binding("VideoHashDisplay"));
            BindResource(hashValue, TextBlock.ForegroundProperty, "HighlightText");

            var hashRow = new StackPanel {
                Orientation = Orientation.Horizontal,
                Spacing = 8,
                Children = { hashLabel, hashValue }
            };
            // The label and the value hide together while no video hash is set.
            hashRow.Bind(Visual.IsVisibleProperty, new Binding("VideoHashDisplay") {
                Converter = ObjectConverters.IsNotNull
            });

            var sessionInfo = new StackPanel {
                Spacing = 4,
                Children = {
                    new StackPanel {
                        Orientation = Orientation.Horizontal,
                        Spacing = 8,
                        Children = { sessionLabel, sessionId }
                    },
                    hashRow
                }
            };
            Grid.SetColumn(sessionInfo, 0);

            var offlineText = new TextBlock {
                FontSize = 9,
                FontWeight = FontWeight.Bold,
                HorizontalAlignment = HorizontalAlignment.Center,
                LetterSpacing = 1
            };
            Localize(offlineText, TextBlock.TextProperty, "Main_OfflineBadge", provider);
            BindResource(offlineText, TextBlock.ForegroundProperty, "InfoBadgeText");

            var offlineBadge = new Border {
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(8, 4, 8, 4),
                Child = offlineText
            };
            BindResource(offlineBadge, Border.BackgroundProperty, "InfoBadgeBg");
            offlineBadge.Bind(Visual.IsVisibleProperty, new Binding("IsOfflineSession"));

            var recordingDot = new Ellipse { Width = 8, Height = 8 };
            BindResource(recordingDot, Shape.FillProperty, "RecordText");

            var recordingTime = new TextBlock {
                FontFamily = MonoFont,
                FontSize = 18,
                FontWeight = FontWeight.Bold
            };
            recordingTime.Bind(TextBlock.TextProperty, new Binding("RecordingTime"));
            BindResource(recordingTime, TextBlock.ForegroundProperty, "RecordText");

            var timerBadge = new Border {
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(8, 4, 8, 4),
                Child = new StackPanel {
                    Orientation = Orientation.Horizontal,
                    Spacing = 6,
                    Children = { recordingDot, recordingTime }
                }
            };
            BindResource(timerBadge, Border.BackgroundProperty, "RecordBadgeBg");

            var recordingText = new TextBlock {
                FontSize = 9,
                FontWeight = FontWeight.Bold,
                HorizontalAlignment = HorizontalAlignment.Center,
                LetterSpacing = 2
            };
            Localize(recordingText, TextBlock.TextProperty, "Main_RecordingBadge", provider);
            BindResource(recordingText, TextBlock.ForegroundProperty, "RecordText");

            var recordingPanel = new StackPanel { Spacing = 2, Children = { timerBadge, recordingText } };
            // The timer and its caption show only while IsRecording is true.
            recordingPanel.Bind(Visual.IsVisibleProperty, new Binding("IsRecording"));

            var closedText = new TextBlock {
                FontSize = 11,
                FontWeight = FontWeight.Bold,
                LetterSpacing = 1
            };
            Localize(closedText, TextBlock.TextProperty, "Main_ClosedBadge", provider);
            BindResource(closedText, TextBlock.ForegroundProperty, "ClosedBadgeText");

            var closedBadge = new Border {
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(10, 5, 10, 5),
                Child = closedText
            };
            BindResource(closedBadge, Border.BackgroundProperty, "ClosedBadgeBg");
            closedBadge.Bind(Visual.IsVisibleProperty, new Binding("SessionClosed"));

            var reportButton = LinkButton("LinkText");
            Localize(reportButton, ContentControl.ContentProperty, "Main_OpenReport", provider);
            reportButton.Bind(Button.CommandProperty, new Binding("OpenReportCommand"));
            reportButton.Bind(Visual.IsVisibleProperty, new Binding("ReportPath") {
                Converter = ObjectConverters.IsNotNull
            });

            // Each child shows on its own flag, so several badges can appear at once; hidden ones
            // take no space in the stack.
            var statePanel = new StackPanel {
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center,
                Spacing = 6,
                Children = { offlineBadge, recordingPanel, closedBadge, reportButton }
            };
            Grid.SetColumn(statePanel, 1);

            var sessionCard = Card();
            Grid.SetRow(sessionCard, 2);
            sessionCard.Child = new Grid {
                ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                Children = { sessionInfo, statePanel }
            };
            return sessionCard;
        }

        private static Control BuildArtifactsCard(IServiceProvider provider) {
            var title = new TextBlock { FontSize = 13, FontWeight = FontWeight.SemiBold };
            Localize(title, TextBlock.TextProperty, "Main_ArtifactsTitle", provider);
            BindResource(title, TextBlock.ForegroundProperty, "TextPrimary");

            var count = new TextBlock {
                Foreground = WhiteBrush,
                FontSize = 11,
                FontWeight = FontWeight.Bold
            };
            count.Bind(TextBlock.TextProperty, new Binding("Artifacts.Count"));

            var countBadge = new Border {
                Background = new ImmutableSolidColorBrush(0xFF0D4EA6),
                CornerRadius = new CornerRadius(10),
                Padding = new Thickness(7, 2, 7, 2),
                Child = count
            };
            // Visibility comes from HasArtifacts, not from Count, so the two must change together
            // for the badge to make sense. The count text updates only when the collection reports
            // a new Count.
            countBadge.Bind(Visual.IsVisibleProperty, new Binding("HasArtifacts"));

            var titleRow = new StackPanel {
                Orientation = Orientation.Horizontal,
                Spacing = 8,
                Margin = new Thickness(0, 0, 0, 10),
                Children = { title, countBadge }
            };
            DockPanel.SetDock(titleRow, Dock.Top);

            var stopIcon = new Rectangle {
                Width = 11,
                Height = 11,
                RadiusX = 1.5,
                RadiusY = 1.5,
                VerticalAlignment = VerticalAlignment.Center
            };
            // The icon takes its fill from the enclosing Button's Foreground, so it matches the
            // label text whenever that brush changes.
            stopIcon.Bind(Shape.FillProperty, new Binding("Foreground") {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(Button) }
            });

            var finishText = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
            Localize(finishText, TextBlock.TextProperty, "Main_Finish", provider);

            var finishButton = new Button {
                Background = new ImmutableSolidColorBrush(0xFF7F1D1D),
                Foreground = WhiteBrush,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Center,
                Padding = new Thickness(0, 10, 0, 10),
                CornerRadius = new CornerRadius(6),
                Margin = new Thickness(0, 12, 0, 0),
                Content = new StackPanel {
                    Orientation = Orientation.Horizontal,
                    Spacing = 10,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Children = { stopIcon, finishText }
                }
            };
            DockPanel.SetDock(finishButton, Dock.Bottom);
            finishButton.Bind(Button.CommandProperty, new Binding("CloseSessionCommand"));

            var emptyText = new TextBlock {
                FontSize = 12,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 40, 0, 0)
            };
            DockPanel.SetDock(emptyText, Dock.Top);
            Localize(emptyText, TextBlock.TextProperty, "Main_NoArtifacts", provider);
            BindResource(emptyText, TextBlock.ForegroundProperty, "TextMuted");
            // Shown only while HasArtifacts is false, the inverse of the count badge.
            emptyText.Bind(Visual.IsVisibleProperty, new Binding("!HasArtifacts"));

            var artifactList = new ItemsControl { ItemTemplate = ArtifactTemplate(provider) };
            artifactList.Bind(ItemsControl.ItemsSourceProperty, new Binding("Artifacts"));

            var scroller = new ScrollViewer {
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                Content = artifactList
            };

            var artifactsCard = Card();
            Grid.SetRow(artifactsCard, 4);
            // Child order matters here as in the root panel. The title docks at the top, the
            // Finish button at the bottom, then the empty text. The scroller comes last so it
            // fills the space between. Hidden children take no space, so the scroller grows into
            // the empty text's place once there are artifacts.
            artifactsCard.Child = new DockPanel {
                Children = { titleRow, finishButton, emptyText, scroller }
            };
            return artifactsCard;
        }

        private static IDataTemplate CaseTemplate() {
            // The template builds fresh controls for each case, and the item becomes their
            // DataContext, so Name and Description bind to the CaseSummary. The ComboBox uses the
            // same template for the closed box and the drop-down list.
            return new FuncDataTemplate<CaseSummary>((_, _) => {
                var caseName = new Run {
                    FontFamily = MonoFont,
                    FontWeight = FontWeight.SemiBold,
                    FontSize = 12,
                    Foreground = new ImmutableSolidColorBrush(0xFF0D4EA6)
                };
                caseName.Bind(Run.TextProperty, new Binding("Name"));

                // The separator is fixed text, so it shows even when Description is empty.
                var separator = new Run {
                    Text = " - ",
                    Foreground = new ImmutableSolidColorBrush(0xFF7D7B9A),
                    FontSize = 12
                };

                var description = new Run {
                    Foreground = new ImmutableSolidColorBrush(0xFF7D7B9A),
                    FontSize = 12
                };
                description.Bind(Run.TextProperty, new Binding("Description"));

                return new TextBlock {
                    Inlines = new InlineCollection { caseName, separator, description }
                };
            });
        }

        private static IDataTemplate ArtifactTemplate(IServiceProvider provider) {
            // One card per ArtifactEntry. Its columns are the details, an 8 px gap and the
            // right-aligned badges.
            return new FuncDataTemplate<ArtifactEntry>((_, _) => {
                var fileName = new TextBlock { FontSize = 12, FontWeight = FontWeight.SemiBold };
                fileName.Bind(TextBlock.TextProperty, new Binding("FileName"));
                BindResource(fileName, TextBlock.ForegroundProperty, "DarkBlue");

                // A fixed colour, unlike the theme-bound file name and hash.
                var uploadStatus = new TextBlock {
                    Foreground = new ImmutableSolidColorBrush(0xFF241668),
                    FontSize = 12
                };
                uploadStatus.Bind(TextBlock.TextProperty, new Binding("UploadStatus"));

                var hash = new TextBlock { TextWrapping = TextWrapping.Wrap, FontSize = 11 };
                hash.Bind(TextBlock.TextProperty, new Binding("Hash"));
                BindResource(hash, TextBlock.ForegroundProperty, "TextSecondary");

                var details = new StackPanel {
                    Spacing = 4,
                    Children = {
                        new StackPanel {
                            Orientation = Orientation.Horizontal,
                            Spacing = 6,
                            Children = { fileName, uploadStatus }
                        },
                        hash
                    }
                };

                var offlineText = new TextBlock {
                    FontSize = 9,
                    FontWeight = FontWeight.Bold,
                    HorizontalAlignment = HorizontalAlignment.Center
                };
                Localize(offlineText, TextBlock.TextProperty, "Main_OfflineBadge", provider);
                BindResource(offlineText, TextBlock.ForegroundProperty, "InfoBadgeText");

                var offlineBadge = new Border {
                    CornerRadius = new CornerRadius(4),
                    Padding = new Thickness(6, 3, 6, 3),
                    Child = offlineText
                };
                BindResource(offlineBadge, Border.BackgroundProperty, "InfoBadgeBg");
                offlineBadge.Bind(Visual.IsVisibleProperty, new Binding("IsOfflineCapture"));

                var recordingDot = new Ellipse { Width = 6, Height = 6 };
                BindResource(recordingDot, Shape.FillProperty, "RecordText");

                var recordingText = new TextBlock {
                    FontSize = 9,
                    FontWeight = FontWeight.Bold,
                    HorizontalAlignment = HorizontalAlignment.Center
                };
                Localize(recordingText, TextBlock.TextProperty, "Main_RecordingBadge", provider);
                BindResource(recordingText, TextBlock.ForegroundProperty, "RecordText");

                var recordingBadge = new Border {
                    CornerRadius = new CornerRadius(4),
                    Padding = new Thickness(6, 3, 6, 3),
                    Child = new StackPanel {
                        Orientation = Orientation.Horizontal,
                        Spacing = 4,
                        Children = { recordingDot, recordingText }
                    }
                };
                BindResource(recordingBadge, Border.BackgroundProperty, "RecordBadgeBg");
                recordingBadge.IsVisible = false;

                var badges = new StackPanel {
                    HorizontalAlignment = HorizontalAlignment.Right,
                    VerticalAlignment = VerticalAlignment.Center,
                    Spacing = 6,
                    Children = { offlineBadge, recordingBadge }
                };
                // Column 1 is the 8 px gap, so the badges never touch the details text.
                Grid.SetColumn(badges, 2);

                var card = new Border {
                    CornerRadius = new CornerRadius(8),
                    BorderThickness = new Thickness(1),
                    Padding = new Thickness(8, 7, 8, 7),
                    Margin = new Thickness(0, 0, 0, 8),
                    Child = new Grid {
                        ColumnDefinitions = new ColumnDefinitions("*,8,Auto"),
                        Children = { details, badges }
                    }
                };
                BindResource(card, Border.BackgroundProperty, "CardBg");
                BindResource(card, Border.BorderBrushProperty, "BorderBrushSoft");
                return card;
            });
        }

        /// <summary>
        /// Source pins both bindings to the shared language switcher, so these items ignore the
        /// window's DataContext. Both paths must be members of that switcher.
        /// </summary>
        private static MenuItem LanguageItem(string headerPath, string commandPath) {
            var item = new MenuItem();
            item.Bind(MenuItem.HeaderProperty, new Binding(headerPath) {
                Source = LanguageSwitcherViewModel.Instance
            });
            item.Bind(MenuItem.CommandProperty, new Binding(commandPath) {
                Source = LanguageSwitcherViewModel.Instance
            });
            return item;
        }

        /// <summary>
        /// Transparent, borderless and unpadded, so the button reads as a text link; its colour
        /// follows the given theme resource key.
        /// </summary>
        private static Button LinkButton(string foregroundKey) {
            var button = new Button {
                Background = TransparentBrush,
                FontSize = 11,
                Padding = new Thickness(0),
                HorizontalAlignment = HorizontalAlignment.Right,
                BorderThickness = new Thickness(0),
                Cursor = new Cursor(StandardCursorType.Hand)
            };
            BindResource(button, TemplatedControl.ForegroundProperty, foregroundKey);
            return button;
        }

        /// <summary>
        /// Each call returns a new Border because a control can have only one parent: the look is
        /// shared, the instance is not.
        /// </summary>
        private static Border Card() {
            var card = new Border {
                CornerRadius = new CornerRadius(8),
                BorderThickness = new Thickness(1),
                Padding = new Thickness(16, 12, 16, 12)
            };
            BindResource(card, Border.BackgroundProperty, "CardBg");
            BindResource(card, Border.BorderBrushProperty, "BorderBrushSoft");
            return card;
        }

        /// <summary>
        /// GetResourceObservable keeps the property in step with the resource. It pushes a value
        /// when the key is found after the control joins the tree, and again whenever the resource
        /// changes, such as on a theme switch. A one-time lookup at build time would miss both.
        /// </summary>
        private static void BindResource(Control target, AvaloniaProperty property, string key) {
            target.Bind(property, target.GetResourceObservable(key));
        }

        /// <summary>
        /// The extension's result decides the path. A binding is attached and keeps updating; any
        /// other value is set once and never updates.
        /// </summary>
        private static void Localize(AvaloniaObject target, AvaloniaProperty property, string key, IServiceProvider provider) {
            object value = new TExtension(key).ProvideValue(provider);
            if (value is IBinding binding) {
                target.Bind(property, binding);
            } else {
                target.SetValue(property, value);
            }
        }
    }
}
