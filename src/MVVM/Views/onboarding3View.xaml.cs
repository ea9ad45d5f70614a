/*
 * Third onboarding screen whose title and description labels get translated text, looked up by
 * tag, once at construction; a failed lookup is only written to the console.
 */
using Microsoft.Maui.Controls;
using Monitor_Mobile.MVVM.Models;
using Monitor_Mobile.MVVM.ViewModels;
using System;

namespace Monitor_Mobile.MVVM.Views;
public partial class onboarding3View : ContentView
{
    public onboarding3View()
    {
        InitializeComponent();
        // Runs after InitializeComponent, which creates the labels it fills.
        getAllTraslation();
    }

    void getAllTraslation() {
        try {
            LBtitle.Text = getTranslation.getTag("T_Onboarding3_title");
            LBdescription.Text = getTranslation.getTag("T_Onboarding3_desc");

        } catch(Exception ex) {
            System.Console.WriteLine(ex.Message);
        }
    }
}
