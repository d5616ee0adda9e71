/*
 * Builds the "Select Deal" page entirely in code. Named styles and two converters go into the
 * page's Resources, then an AbsoluteLayout is filled with the deal list, a busy spinner and a
 * Back/SELECT button row, with two overlay panels stacked on top. Nearly everything visible is
 * driven by bindings to the page's BindingContext: MatchingDeals fills the list, IsBusy shows the
 * spinner, IsSlow reveals a loading panel with a countdown, and PrintingRequested reveals a
 * sending panel. Button taps go to OnBackClicked and OnSelectDealConfirm, and each list row comes
 * from CreateDealCell.
 */
using ZENVIVIO.RetailPDA.Converters;
using ZENVIVIO.RetailPDA.Interfaces;
using Xamarin.Forms;

namespace ZENVIVIO.RetailPDA.Views
{
	public partial class DealCheckList : ScanCapableView, IDisplayActionSheet
	{
		/// <summary>
		/// These controls are kept as fields rather than locals so they stay reachable outside
		/// InitializeComponent.
		/// </summary>
		private ListView DealListView;
		private Button btnBack;
		private Button btnDealSelectConfirm;
		private ContentView overlay;
		private ContentView overlayPrint;

		private void InitializeComponent ()
		{
			// None of the styles below is applied in this method. They only become usable once
			// registered by key in Resources further down.
			var darkerLabel = new Style (typeof (Label))
			{
				Setters =
				{
					new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex ("#ddd") },
					new Setter { Property = Label.TextColorProperty, Value = Color.Black },
					new Setter { Property = Label.FontSizeProperty, Value = 14d },
					new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center },
					new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Start },
					new Setter { Property = View.MarginProperty, Value = new Thickness (0, 0, 5, 0) }
				}
			};

			var darkerLabelEditable = new Style (typeof (Label))
			{
				Setters =
				{
					new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex ("#f6c68b") },
					new Setter { Property = Label.TextColorProperty, Value = Color.Black },
					new Setter { Property = Label.FontSizeProperty, Value = 14d },
					new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center },
					new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Start },
					new Setter { Property = View.MarginProperty, Value = new Thickness (0, 0, 5, 0) }
				}
			};

			// The background is read from the application resources once, at build time. The
			// setter holds that object, so a later change to "EditableFieldColor" is not picked up
			// by this style.
			var darkerEntryEditable = new Style (typeof (Entry))
			{
				Setters =
				{
					new Setter { Property = VisualElement.BackgroundColorProperty, Value = Application.Current.Resources ["EditableFieldColor"] },
					new Setter { Property = Entry.TextColorProperty, Value = Color.Black },
					new Setter { Property = Entry.FontSizeProperty, Value = 14d },
					new Setter { Property = Entry.HorizontalTextAlignmentProperty, Value = TextAlignment.Start },
					new Setter { Property = View.MarginProperty, Value = new Thickness (0, 0, 5, 0) }
				}
			};

			var pickerGreenStyle = new Style (typeof (Picker))
			{
				Setters =
				{
					new Setter { Property = VisualElement.BackgroundColorProperty, Value = Application.Current.Resources ["EditableFieldColor"] },
					new Setter { Property = Picker.FontSizeProperty, Value = Device.GetNamedSize (NamedSize.Medium, typeof (Picker)) }
				}
			};

			var pickerStyle1 = new Style (typeof (Picker))
			{
				Setters =
				{
					new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex ("#45c4e5b3") },
					new Setter { Property = Picker.FontSizeProperty, Value = 16d }
				}
			};

			var lighterLabel = new Style (typeof (Label))
			{
				Setters =
				{
					new Setter { Property = Label.TextColorProperty, Value = Color.Black },
					new Setter { Property = Label.FontSizeProperty, Value = 20d },
					new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center },
					new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Start }
				}
			};

			var blueLabel = new Style (typeof (Label))
			{
				Setters =
				{
					new Setter { Property = Label.TextColorProperty, Value = Color.DarkBlue },
					new Setter { Property = Label.FontSizeProperty, Value = 14d },
					new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold },
					new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center },
					new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Start },
					new Setter { Property = View.MarginProperty, Value = new Thickness (5, 0, 0, 0) }
				}
			};

			var blueLabelSmaller = new Style (typeof (Label))
			{
				Setters =
				{
					new Setter { Property = Label.TextColorProperty, Value = Color.DarkBlue },
					new Setter { Property = Label.FontSizeProperty, Value = 11d },
					new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold },
					new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center },
					new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Start },
					new Setter { Property = View.MarginProperty, Value = new Thickness (5, 0, 0, 0) }
				}
			};

			// Assigning a new dictionary replaces any resources the page had. Lookups by these
			// keys from elements in this page's tree resolve here before falling back to the
			// application resources.
			Resources = new ResourceDictionary
			{
				{ "darkerLabel", darkerLabel },
				{ "darkerLabelEditable", darkerLabelEditable },
				{ "darkerEntryEditable", darkerEntryEditable },
				{ "pickerGreenStyle", pickerGreenStyle },
				{ "pickerStyle1", pickerStyle1 },
				{ "lighterLabel", lighterLabel },
				{ "blueLabel", blueLabel },
				{ "blueLabelSmaller", blueLabelSmaller },
				{ "percentConvert", new PercentValueConverter () },
				{ "rboolConvert", new ReverseBooleanConverter () }
			};

			Title = "Select Deal";

			var rootLayout = new AbsoluteLayout ();

			var mainLayout = new StackLayout { Spacing = 0 };
			// Proportional bounds (0,0,1,1) with all flags make the main stack fill the whole
			// root, whatever the screen size.
			AbsoluteLayout.SetLayoutBounds (mainLayout, new Rectangle (0, 0, 1, 1));
			AbsoluteLayout.SetLayoutFlags (mainLayout, AbsoluteLayoutFlags.All);

			// This empty 20-unit stack is a fixed top spacer.
			mainLayout.Children.Add (new StackLayout { HeightRequest = 20 });

			var busyIndicator = new ActivityIndicator ();
			busyIndicator.SetBinding (ActivityIndicator.IsRunningProperty, "IsBusy");
			// Binding visibility as well as IsRunning to IsBusy removes the spinner from the stack
			// when idle, so it takes no vertical space.
			busyIndicator.SetBinding (VisualElement.IsVisibleProperty, "IsBusy");
			mainLayout.Children.Add (busyIndicator);

			DealListView = new ListView
			{
				Header = "",
				HasUnevenRows = true,
				Margin = new Thickness (20, 0)
			};
			// HasUnevenRows lets each cell report its own height instead of sharing one row
			// height.
			DealListView.SetBinding (ListView.ItemsSourceProperty, "MatchingDeals");

			// The template calls CreateDealCell once for each cell it needs. That method must
			// return a Cell, since a ListView template produces cells.
			DealListView.ItemTemplate = new DataTemplate (CreateDealCell);

			mainLayout.Children.Add (DealListView);

			// EndAndExpand makes this row absorb the leftover height under the list, which pins
			// the buttons to the bottom edge.
			var buttonLayout = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				VerticalOptions = LayoutOptions.EndAndExpand,
				Margin = new Thickness (0, 0, 0, 10),
				HorizontalOptions = LayoutOptions.Center
			};

			btnBack = new Button { Text = "< Back" };
			btnBack.Clicked += OnBackClicked;
			btnBack.Style = (Style)Application.Current.Resources ["standardButton"];
			btnBack.IsVisible = true;
			btnBack.IsEnabled = true;
			// The AutomationId gives UI tests a stable handle for finding this button.
			btnBack.AutomationId = "btnBackDealCheck";
			buttonLayout.Children.Add (btnBack);

			btnDealSelectConfirm = new Button { Text = "SELECT" };
			btnDealSelectConfirm.Style = (Style)Application.Current.Resources ["standardButton"];
			// Only on iOS is the SELECT button narrowed to a fixed 80-unit width with small side
			// padding. Other platforms keep the width the style gives it.
			if (Device.RuntimePlatform == Device.iOS)
			{
				btnDealSelectConfirm.Padding = new Thickness (8, 0);
				btnDealSelectConfirm.WidthRequest = 80;
			}
			btnDealSelectConfirm.Clicked += OnSelectDealConfirm;
			btnDealSelectConfirm.IsVisible = true;
			buttonLayout.Children.Add (btnDealSelectConfirm);

			mainLayout.Children.Add (buttonLayout);
			// Child order sets drawing order in the AbsoluteLayout. The main stack goes in first,
			// so both overlays added later draw over the list and buttons.
			rootLayout.Children.Add (mainLayout);

			overlay = new ContentView
			{
				BackgroundColor = Color.FromHex ("#EFFFFFFF"),
				Padding = new Thickness (10, 0)
			};
			// The initial size is zero, so the panel occupies nothing until the trigger below
			// gives it real bounds.
			AbsoluteLayout.SetLayoutBounds (overlay, new Rectangle (0.5, 0.2, 0, 0));
			AbsoluteLayout.SetLayoutFlags (overlay, AbsoluteLayoutFlags.All);
			overlay.SetBinding (VisualElement.IsVisibleProperty, "IsSlow");
			// When IsSlow becomes true, the trigger sets bounds to 60% width and 30% height. On a
			// 400x800 page that gives a 240x240 panel at x = (400-240)*0.5 = 80 and y =
			// (800-240)*0.2 = 112. When IsSlow turns false again, the trigger restores the
			// zero-size bounds.
			overlay.Triggers.Add (new DataTrigger (typeof (ContentView))
			{
				Binding = new Binding ("IsSlow"),
				Value = true,
				Setters = { new Setter { Property = AbsoluteLayout.LayoutBoundsProperty, Value = new Rectangle (0.5, 0.2, 0.6, 0.3) } }
			});

			var overlayLayout = new StackLayout ();
			overlayLayout.Children.Add (new Label
			{
				TextColor = Color.DarkBlue,
				FontSize = Device.GetNamedSize (NamedSize.Medium, typeof (Label)),
				FontAttributes = FontAttributes.Bold,
				Text = "Loading...",
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				Margin = new Thickness (0, 30, 0, 0)
			});
			overlayLayout.Children.Add (new Label
			{
				TextColor = Color.DarkBlue,
				FontSize = Device.GetNamedSize (NamedSize.Medium, typeof (Label)),
				FontAttributes = FontAttributes.Bold,
				Text = "Please Wait",
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center
			});

			var timerLabel = new Label
			{
				TextColor = Color.DarkBlue,
				FontSize = Device.GetNamedSize (NamedSize.Medium, typeof (Label)),
				FontAttributes = FontAttributes.Bold,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center
			};
			// The N0 format rounds TimerTicks to a whole number with group separators, for example
			// 12.6 is shown as "Seconds Remaining 13".
			timerLabel.SetBinding (Label.TextProperty, "TimerTicks", stringFormat: "Seconds Remaining {0:N0}");
			overlayLayout.Children.Add (timerLabel);

			var timerProgress = new ProgressBar { ProgressColor = Color.Green };
			// The bar reads the same TimerTicks value. ProgressBar coerces Progress into the 0 to
			// 1 range.
			timerProgress.SetBinding (ProgressBar.ProgressProperty, "TimerTicks");
			overlayLayout.Children.Add (timerProgress);

			var slowIndicator = new ActivityIndicator ();
			// The spinner spins only while IsSlow is set but is shown while IsBusy is set. It
			// appears only when both are true, because the whole overlay is already hidden without
			// IsSlow.
			slowIndicator.SetBinding (ActivityIndicator.IsRunningProperty, "IsSlow");
			slowIndicator.SetBinding (VisualElement.IsVisibleProperty, "IsBusy");
			Grid.SetRow (slowIndicator, 10);
			Grid.SetColumnSpan (slowIndicator, 4);
			overlayLayout.Children.Add (slowIndicator);

			overlay.Content = overlayLayout;
			rootLayout.Children.Add (overlay);

			overlayPrint = new ContentView
			{
				BackgroundColor = Color.FromHex ("#EFFFFFFF"),
				Padding = new Thickness (10, 0)
			};
			// This panel gets no starting bounds of its own. Its 60% by 30% size comes only from
			// the trigger while PrintingRequested is true.
			AbsoluteLayout.SetLayoutFlags (overlayPrint, AbsoluteLayoutFlags.All);
			overlayPrint.SetBinding (VisualElement.IsVisibleProperty, "PrintingRequested");
			overlayPrint.Triggers.Add (new DataTrigger (typeof (ContentView))
			{
				Binding = new Binding ("PrintingRequested"),
				Value = true,
				Setters = { new Setter { Property = AbsoluteLayout.LayoutBoundsProperty, Value = new Rectangle (0.5, 0.2, 0.6, 0.3) } }
			});

			var printLayout = new StackLayout ();
			printLayout.Children.Add (new Label
			{
				TextColor = Color.DarkBlue,
				FontSize = Device.GetNamedSize (NamedSize.Medium, typeof (Label)),
				FontAttributes = FontAttributes.Bold,
				Text = "Sending...",
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				Margin = new Thickness (0, 30, 0, 0)
			});
			// The icon is loaded by file name from the platform's bundled resources.
			printLayout.Children.Add (new Image { Source = ImageSource.FromFile ("PrintingIcon.png") });

			overlayPrint.Content = printLayout;
			rootLayout.Children.Add (overlayPrint);

			// The page's content is set only after the root holds every child, so the page shows
			// the finished tree.
			Content = rootLayout;
		}
	}
}
