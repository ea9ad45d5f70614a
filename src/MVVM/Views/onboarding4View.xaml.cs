/*
 * Fourth onboarding screen, built like the third: labels are filled from translation tags after
 * InitializeComponent, and failures only reach the console.
 */
using Microsoft.Maui.Controls;
using System;

namespace Monitor_Mobile.MVVM.Views;
public partial class onboarding4View : ContentView
{
    public onboarding4View()
    {
        InitializeComponent();
        getAllTraslation();
    }

    void getAllTraslation() {
        try {
            // A throw here also skips the description line below.
            LBtitle.Text = Models.getTranslation.getTag("T_Onboarding4_title");
            LBdescription.Text = Models.getTranslation.getTag("T_Onboarding4_desc");

        } catch(Exception ex) {
            System.Console.WriteLine(ex.Message);
        }
    }
}
