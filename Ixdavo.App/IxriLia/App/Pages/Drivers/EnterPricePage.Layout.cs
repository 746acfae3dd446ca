/*
 * Builds the price-entry page in code. A header is bound to EditDeliveryItem, then eight questions
 * whose labels, answer buttons and answer panels bind to Question1 to Question8 on the binding
 * context, then a help section with call buttons. Question labels come from CreateQuestionLabel
 * and buttons from CreateAnswerButton or CreateCallButton, and all buttons are styled through
 * ApplyButtonStyle. The three entry fields are kept so that other page code can focus them.
 */
using System;
using IxriLia.App.Controls;
using IxriLia.App.Library;
using Xamarin.Forms; 
using Xamarin.Forms.Xaml; 
namespace IxriLia.App.Pages.Drivers
{ 
	[global::Xamarin.Forms.Xaml.XamlFilePathAttribute("Pages\\Drivers\\EnterPricePage.xaml")]
	public partial class EnterPricePage : global::Xamarin.Forms.ContentPage
	{public EnterPricePage()
		{
			InitializeComponent ();
		}

		/// <summary>
		/// These are assigned only inside InitializeComponent and stay null until it runs.
		/// </summary>
		private DoneEntry SubstitutionName;
		private Entry Quantity;
		private Entry EditPriceEntry;

		private static readonly Color PageColor = Color.FromRgb(254, 127, 0);
		private static readonly Color HeaderColor = Color.FromRgb(255, 102, 0);
		/// <summary>
		/// An alpha of 17 out of 255 gives a faint translucent grey behind every button.
		/// </summary>
		private static readonly Color ButtonBackgroundColor = Color.FromRgba(0, 0, 0, 17);

		private void InitializeComponent()
		{
			var stringToColorConverter = new StringToColorConverter();
			Resources = new ResourceDictionary();
			Resources.Add("StringToColorConverter", stringToColorConverter);
			BackgroundColor = PageColor;
			Title = "Enter Price";

			// Header with product image and message
			var productImageSource = new UriImageSource
			{
				CacheValidity = TimeSpan.FromDays(1),
				CachingEnabled = true
			};
			productImageSource.SetBinding(UriImageSource.UriProperty, "EditDeliveryItem.ProductImageUri");
			var productImage = new Image
			{
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HeightRequest = 50,
				WidthRequest = 50,
				Source = productImageSource
			};

			var headerMessage = new Label
			{
				TextColor = Color.Black,
				FontAttributes = FontAttributes.Bold,
				FontSize = LabelSize(NamedSize.Medium),
				VerticalOptions = LayoutOptions.StartAndExpand
			};
			headerMessage.SetBinding(Label.TextProperty, "EditDeliveryItem.HeaderMessage");

			var header = new StackLayout
			{
				BackgroundColor = HeaderColor,
				Children =
				{
					new StackLayout
					{
						Spacing = 10,
						Orientation = StackOrientation.Horizontal,
						Margin = new Thickness(10),
						Children = { productImage, headerMessage }
					},
					new Label
					{
						Text = "Please answer the questions. Tap on any question to go back.",
						TextColor = Color.Black,
						FontSize = LabelSize(NamedSize.Small),
						Margin = new Thickness(10)
					}
				}
			};

			var questions = new StackLayout
			{
				Spacing = 10,
				Margin = new Thickness(10)
			};

			// Question 1
			questions.Children.Add(CreateQuestionLabel("Question1", stringToColorConverter));
			questions.Children.Add(CreateAnswerButton("Yes", "Question1.Yes", "Question1.AnswerIsVisible"));
			questions.Children.Add(CreateAnswerButton("No stock / substitution", "Question1.No", "Question1.AnswerIsVisible"));

			// Question 2
			questions.Children.Add(CreateQuestionLabel("Question2", stringToColorConverter));
			var substitutionMessage = new Label
			{
				FontSize = LabelSize(NamedSize.Small),
				VerticalOptions = LayoutOptions.FillAndExpand,
				LineBreakMode = LineBreakMode.WordWrap,
				TextColor = Color.Black
			};
			substitutionMessage.SetBinding(Label.TextProperty, "EditDeliveryItem.SubstitutionMessage");
			var question2Answers = new StackLayout
			{
				Padding = new Thickness(20, 0, 20, 10),
				Children =
				{
					substitutionMessage,
					new Label
					{
						Text = "Have you found a substitution?",
						FontSize = LabelSize(NamedSize.Small),
						VerticalOptions = LayoutOptions.FillAndExpand,
						LineBreakMode = LineBreakMode.WordWrap,
						TextColor = Color.Black
					},
					CreateAnswerButton("Yes", "Question2.Yes", "Question2.AnswerIsVisible"),
					CreateAnswerButton("No", "Question2.No", "Question2.AnswerIsVisible")
				}
			};
			question2Answers.SetBinding(VisualElement.IsVisibleProperty, "Question2.AnswerIsVisible");
			questions.Children.Add(question2Answers);

			// Question 3
			questions.Children.Add(CreateQuestionLabel("Question3", stringToColorConverter));
			var substitutionError = new Label
			{
				TextColor = Color.DarkRed,
				FontSize = LabelSize(NamedSize.Small)
			};
			substitutionError.SetBinding(Label.TextProperty, "SubstitutionError");
			SubstitutionName = new DoneEntry
			{
				HeightRequest = 40,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				TextColor = Color.Black,
				BackgroundColor = Color.Transparent
			};
			SubstitutionName.SetBinding(Entry.TextProperty, "SubstitutionName", BindingMode.TwoWay);
			var question3Answers = new StackLayout
			{
				Padding = new Thickness(20, 0, 20, 10),
				Children =
				{
					new Label
					{
						Text = "Please enter a description of the substitution",
						FontSize = LabelSize(NamedSize.Small),
						TextColor = Color.Black
					},
					substitutionError,
					SubstitutionName,
					CreateAnswerButton("OK", "Question3.Yes", "Question3.AnswerIsVisible")
				}
			};
			question3Answers.SetBinding(VisualElement.IsVisibleProperty, "Question3.AnswerIsVisible");
			questions.Children.Add(question3Answers);

			// Question 4
			questions.Children.Add(CreateQuestionLabel("Question4", stringToColorConverter));
			questions.Children.Add(CreateAnswerButton("Yes", "Question4.Yes", "Question4.AnswerIsVisible"));
			questions.Children.Add(CreateAnswerButton("No", "Question4.No", "Question4.AnswerIsVisible"));

			// Question 5
			questions.Children.Add(CreateQuestionLabel("Question5", stringToColorConverter));
			var purchasedQuantityError = new Label
			{
				TextColor = Color.DarkRed,
				FontSize = LabelSize(NamedSize.Small)
			};
			purchasedQuantityError.SetBinding(Label.TextProperty, "PurchasedQuantityError");
			purchasedQuantityError.SetBinding(VisualElement.IsVisibleProperty, "Question5.AnswerIsVisible");
			questions.Children.Add(purchasedQuantityError);

			Quantity = new Entry
			{
				Keyboard = Keyboard.Numeric,
				WidthRequest = 120,
				HeightRequest = 40,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				TextColor = Color.Black,
				BackgroundColor = Color.Transparent
			};
			Quantity.SetBinding(Entry.TextProperty, "PurchasedQuantity", BindingMode.TwoWay);
			var question5Answers = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Children =
				{
					Quantity,
					CreateAnswerButton("OK", "Question5.Number", null)
				}
			};
			question5Answers.SetBinding(VisualElement.IsVisibleProperty, "Question5.AnswerIsVisible");
			questions.Children.Add(question5Answers);

			// Question 6
			questions.Children.Add(CreateQuestionLabel("Question6", stringToColorConverter));
			questions.Children.Add(CreateAnswerButton("Price of each item", "Question6.No", "Question6.AnswerIsVisible"));
			var totalPriceButton = CreateAnswerButton(null, "Question6.Yes", "Question6.AnswerIsVisible");
			totalPriceButton.SetBinding(Button.TextProperty, "TotalPriceOfAllItems");
			questions.Children.Add(totalPriceButton);

			// Question 7
			questions.Children.Add(CreateQuestionLabel("Question7", stringToColorConverter));
			var newPriceMessage = new Label
			{
				FontSize = LabelSize(NamedSize.Small),
				TextColor = Color.Black
			};
			newPriceMessage.SetBinding(Label.TextProperty, "NewPriceMessage");
			newPriceMessage.SetBinding(Label.FontAttributesProperty, "NewPriceMessageAttributes");
			var newPriceError = new Label
			{
				TextColor = Color.DarkRed,
				FontSize = LabelSize(NamedSize.Small)
			};
			newPriceError.SetBinding(Label.TextProperty, "NewPriceError");
			EditPriceEntry = new Entry
			{
				Keyboard = Keyboard.Numeric,
				WidthRequest = 120,
				HeightRequest = 40,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				TextColor = Color.Black,
				BackgroundColor = Color.Transparent
			};
			EditPriceEntry.SetBinding(Entry.TextProperty, "NewPrice", BindingMode.TwoWay);
			var question7Answers = new StackLayout
			{
				Padding = new Thickness(20, 0, 20, 10),
				Children =
				{
					newPriceMessage,
					newPriceError,
					new StackLayout
					{
						Orientation = StackOrientation.Horizontal,
						Children =
						{
							new Label
							{
								Text = "£",
								FontSize = LabelSize(NamedSize.Large),
								WidthRequest = 20,
								VerticalOptions = LayoutOptions.CenterAndExpand,
								TextColor = Color.Black
							},
							EditPriceEntry,
							CreateAnswerButton("OK", "SetPriceCommand", null)
						}
					}
				}
			};
			question7Answers.SetBinding(VisualElement.IsVisibleProperty, "Question7.AnswerIsVisible");
			questions.Children.Add(question7Answers);

			// Question 8
			questions.Children.Add(CreateQuestionLabel("Question8", stringToColorConverter));
			var outOfStockMessage = new Label
			{
				FontSize = LabelSize(NamedSize.Small),
				TextColor = Color.Black
			};
			outOfStockMessage.SetBinding(Label.TextProperty, "EditDeliveryItem.OutOfStockMessage");
			var outOfStockButton = new Button { Text = "OUT OF STOCK" };
			ApplyButtonStyle(outOfStockButton);
			outOfStockButton.SetBinding(Button.CommandProperty, "OutOfStockCommand");
			var question8Answers = new StackLayout
			{
				Padding = new Thickness(20, 0, 20, 10),
				Children = { outOfStockMessage, outOfStockButton }
			};
			question8Answers.SetBinding(VisualElement.IsVisibleProperty, "Question8.AnswerIsVisible");
			questions.Children.Add(question8Answers);

			questions.Children.Add(new StackLayout { Padding = new Thickness(100, 20, 20, 0) });

			// Help
			questions.Children.Add(new StackLayout
			{
				BackgroundColor = HeaderColor,
				Padding = new Thickness(2),
				Children =
				{
					new Label
					{
						Text = "Help",
						TextColor = Color.White,
						FontSize = LabelSize(NamedSize.Medium),
						FontAttributes = FontAttributes.Bold
					}
				}
			});

			var helpMessage = new Label
			{
				FontSize = LabelSize(NamedSize.Small),
				TextColor = Color.Black
			};
			helpMessage.SetBinding(Label.TextProperty, "EditDeliveryItem.HelpMessage");
			questions.Children.Add(new StackLayout
			{
				Padding = new Thickness(20, 0, 20, 20),
				Children =
				{
					helpMessage,
					new StackLayout
					{
						Orientation = StackOrientation.Horizontal,
						Children =
						{
							CreateCallButton("CALL CUSTOMER", "CallCustomerCommand", 150),
							CreateCallButton("CALL US", "CallUsCommand", 100)
						}
					}
				}
			});

			var scrollView = new ScrollView
			{
				Content = new StackLayout
				{
					Children = { header, questions }
				}
			};
			AbsoluteLayout.SetLayoutBounds(scrollView, new Rectangle(0, 0, 1, 1));
			AbsoluteLayout.SetLayoutFlags(scrollView, AbsoluteLayoutFlags.All);

			Content = new StackLayout
			{
				BackgroundColor = PageColor,
				Spacing = 5,
				Children = { scrollView }
			};
		}

		private static double LabelSize(NamedSize size)
		{
			return Device.GetNamedSize(size, typeof(Label));
		}

		private static Label CreateQuestionLabel(string question, IValueConverter colourConverter)
		{
			var label = new Label
			{
				FontSize = LabelSize(NamedSize.Large),
				FontAttributes = FontAttributes.Bold
			};
			label.SetBinding(Label.TextProperty, question + ".Label");
			label.SetBinding(Label.TextColorProperty, new Binding(question + ".QuestionColour", converter: colourConverter));
			label.SetBinding(VisualElement.IsVisibleProperty, question + ".QuestionIsVisible");

			var tap = new TapGestureRecognizer();
			// Tapping a question label runs that question's Reset command, which is how the
			// header's hint to tap a question to go back takes effect.
			tap.SetBinding(TapGestureRecognizer.CommandProperty, question + ".Reset");
			label.GestureRecognizers.Add(tap);
			return label;
		}

		private static void ApplyButtonStyle(Button button)
		{
			button.BackgroundColor = ButtonBackgroundColor;
			button.BorderColor = Color.Black;
			button.BorderRadius = 1;
			button.BorderWidth = 1;
			button.TextColor = Color.Black;
		}

		private static Button CreateAnswerButton(string text, string commandPath, string visiblePath)
		{
			var button = new Button { Text = text };
			ApplyButtonStyle(button);
			button.WidthRequest = 100;
			button.SetBinding(Button.CommandProperty, commandPath);
			// With no path, visibility is left unbound; this is used where the enclosing panel's
			// binding already hides the button.
			if (visiblePath != null)
			{
				button.SetBinding(VisualElement.IsVisibleProperty, visiblePath);
			}
			return button;
		}

		private static Button CreateCallButton(string text, string commandPath, double width)
		{
			var button = new Button
			{
				Text = text,
				HorizontalOptions = LayoutOptions.StartAndExpand
			};
			button.SetBinding(Button.CommandProperty, commandPath);
			ApplyButtonStyle(button);
			button.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Button));
			button.HeightRequest = 40;
			button.WidthRequest = width;
			return button;
		}
	}
}
