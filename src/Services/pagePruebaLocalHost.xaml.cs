/*
 * Sends a GET with an empty JSON body to a fixed local WeatherForecast endpoint, once on
 * construction and again on each button click, ignoring the result.
 */
using System;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace Monitor_Mobile.Services;

public partial class pagePruebaLocalHost : ContentPage
{
	public pagePruebaLocalHost()
	{
		InitializeComponent();
		// Started without awaiting, so the constructor returns at once; errors are printed inside
		// consumeRestLocalHost.
		consumeRestLocalHost().ConfigureAwait(false);

	}

    private async Task consumeRestLocalHost()
	{
		try
		{
			ApiService serviceApi = new ApiService();
			string url = $"http://10.0.2.2:5047/WeatherForecast";

			JsonObject jsonObject = new();

			var response = await serviceApi.Get<JsonObject>(url, jsonObject);
			_ = response.IsSuccess;
		}
		catch (Exception ex)
		{
			System.Console.WriteLine(ex.Message);
		}
    }

    private async void Button_Clicked(object sender, EventArgs e)
    {
        await consumeRestLocalHost();
    }
}
