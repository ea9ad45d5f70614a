/*
 * Pairs an onboarding ContentView page with its width and height values.
 */
namespace Monitor_Mobile.MVVM.Models
{
    public class onboardingModel
    {
        public Microsoft.Maui.Controls.ContentView page { get; set; }
        public double width { get; set; }
        public double height { get; set; }
    }
}
