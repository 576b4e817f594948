/*
 * Builds WPF images from PNG files embedded in the XPlan assembly's Images folder, taking each
 * file name from a ResourceImage enum member. Every call creates a new Image or BitmapImage, so
 * nothing is cached or shared between callers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace XPlan
{
  internal class ResourcesHelper
  {
    public static Image GetImage(ResourceImage image)
    {
      // The file name is the enum member's name plus ".png", so renaming a member means renaming
      // its image file.
      return GetImage(image.ToString() + ".png");
    }
    public static Image GetImage(ResourceImage image, Int32 width, Int32 height)
    {
      var result = GetImage(image.ToString() + ".png");
      result.Width = width;
      result.Height = height;
      // Requests high-quality scaling when the bitmap is drawn at the requested size, such as
      // 16×16 for menu icons.
      System.Windows.Media.RenderOptions.SetBitmapScalingMode(result, System.Windows.Media.BitmapScalingMode.HighQuality);
      return result;
    }
    public static ImageSource GetImageSource(ResourceImage image)
    {
      return GetImageSource(image.ToString() + ".png");
    }
    protected static Image GetImage(String fileName)
    {
      var result = new Image();
      result.Source = new BitmapImage(new Uri("pack://application:,,,/XPlan;component/Images/" + fileName));
      return result;
    }
    protected static ImageSource GetImageSource(String fileName)
    {
      return new BitmapImage(new Uri("pack://application:,,,/XPlan;component/Images/" + fileName));
    }
    /// <summary>
    /// Any exception while building the image is caught and ignored, leaving the menu item's
    /// existing icon in place.
    /// </summary>
    public static void TrySetMenuItemIcon(MenuItem menuItem, ResourceImage image)
    {
      try
      {
        menuItem.Icon = ResourcesHelper.GetImage(image, 16, 16);
      }
      catch { }
    }
  }
}
