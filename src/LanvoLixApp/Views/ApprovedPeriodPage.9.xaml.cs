using Microsoft.Maui.Controls;
using LanvoLixApp.Model;
using LanvoLixApp.UIComponents;


namespace LanvoLixApp.Views;

public partial class ApprovedPeriodPage : LanvoLixBasePage
{
	/// <summary>
	/// Activity list display on xaml:
	/// <label Text="{Binding DecodedName}" />
	/// <label Text="{Binding TotalTime}" />
	/// </summary>
    object GetActivityList()
	{
		var separatorLabel = new Label{
			Text = " - ",
			FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
			HorizontalOptions = LayoutOptions.Start
		};
		Grid.SetColumn(separatorLabel, 0);

		var nameLabel = new Label{
			FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
			HorizontalOptions = LayoutOptions.Start
		};
		Grid.SetColumn(nameLabel, 1);
		// nameof keeps the binding path tied to the ActivityTotal property, so removing that
		// property fails the build instead of leaving the label blank.
		nameLabel.SetBinding(Label.TextProperty, nameof(ActivityTotal.DecodedName));

		// The fixed 42-unit width and end-aligned text line totals up at the same right edge on
		// every row.
		var totalLabel = new Label{
			   HorizontalOptions = LayoutOptions.End,
			   HorizontalTextAlignment = TextAlignment.End,
			   WidthRequest = 42,
				FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
				};
		totalLabel.SetBinding(Label.TextProperty, nameof(ActivityTotal.TotalTime));

		return new StackLayout
		{
			Orientation = StackOrientation.Vertical,
			Children =
			{
				new StackLayout
				{
					// Children render left to right in listed order.
					Orientation = StackOrientation.Horizontal,
					Children =
					{
						separatorLabel,
						nameLabel,
						totalLabel
					}
				}
			}
		};
	}
}
