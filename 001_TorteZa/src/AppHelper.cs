/*
 * Static, mutable screen metrics, zoom and font factors, plus a fixed ru-RU format provider. Only
 * Culture is assigned here.
 */
namespace TorteZa
{
  using System;

  using Xamarin.Forms;

  public static class AppHelper
  {
    public static IFormatProvider Culture = new System.Globalization.CultureInfo("ru-RU");

    public static double ChatZoom { get; set; }

    public static double Density;

    /// <summary>
    /// Constant computes CellWidth from ScreenSize.Width once, on first use, so ScreenSize must be
    /// set before Constant is touched.
    /// </summary>
    public static Size ScreenSize
    {
      get;
      set;
    }

    public static Size ScreenSizePixels
    {
      get;
      set;
    }

    public static double WebViewZoom { get; set; }

    public static double Zoom
    {
      get;
      set;
    }

    public static double FontX;
  }
}
