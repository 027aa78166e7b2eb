// The start of the app as Android does it, on the stand-in host: MainApplication.OnCreate, then
// MainActivity.OnCreate (which sets everything up and loads the app). Prints the first page shown
// and who is signed in.
using System;
using Android.App;
using TorteZa.DAL;
using TorteZa.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

ActivityThread.Start<MainApplication, MainActivity>();
var shown = FormsPlatform.Main.Run(() =>
{
	var page = ((MasterDetailPage)Xamarin.Forms.Application.Current.MainPage).Detail;
	var user = UserDAL.GetLoginTicket() != null ? UserDAL.CurrentUser : null;
	return $"First page: {page.GetType().Name} \"{page.Title}\"\nSigned in: "
		+ (user == null ? "nobody" : $"{user["Name"]} (id {user["Id"]})");
});
Console.WriteLine(shown);
