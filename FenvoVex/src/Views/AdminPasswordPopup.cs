/*
 * Builds a popup entirely in code, with a centered heading, a thin gray divider, a prompt and a
 * masked password field stacked vertically.
 */
using CommunityToolkit.Maui.Views;
using FenvoVex.ViewModels;

namespace FenvoVex.Views;

public class AdminPasswordPopup : Popup
{
	public AdminPasswordPopup()
	{
		// The entry is created before the layout so the same instance can be placed in the stack;
		// IsPassword hides the typed characters.
		Entry entry = new Entry()
		{
			Placeholder = "Password",
			IsPassword = true,
			WidthRequest = 200
		};

		this.Content = new VerticalStackLayout
		{
			Children =
			{
				new Label
				{
					Text = "Admin-Zugang",
					FontSize = 20,
					TextColor = Colors.Black,
					HorizontalTextAlignment = TextAlignment.Center
				},
				new BoxView
				{
					Color = Colors.LightGray,
					HeightRequest = 1,
					Margin = new Thickness(0, 10, 0, 10)
				},
				new Label
				{
					FontSize = 15,
					Text = "Bitte Password eingeben",
					HorizontalTextAlignment = TextAlignment.Center
				},
				entry,
                new HorizontalStackLayout 
                {
                    Children =
                    {
                    }
                }
            }
		};
	
	}
}
