// Stand-in for the AsyncImageLoader.Avalonia package (not served here): the attached property
// ImageLoader.Source loads a picture from an http(s) address, an avares:// address or a file path off
// the UI thread and sets it as the Image's Source. A failed load leaves the image empty.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media.Imaging;
using Avalonia.Platform;

namespace AsyncImageLoader;

public class ImageLoader
{
    private static readonly HttpClient Http = new();

    public static readonly AttachedProperty<string?> SourceProperty =
        AvaloniaProperty.RegisterAttached<ImageLoader, Image, string?>("Source");

    static ImageLoader()
    {
        SourceProperty.Changed.AddClassHandler<Image>((image, e) => Load(image, e.NewValue as string));
    }

    public static string? GetSource(Image image) => image.GetValue(SourceProperty);

    public static void SetSource(Image image, string? value) => image.SetValue(SourceProperty, value);

    private static async void Load(Image image, string? source)
    {
        image.Source = null;
        if (string.IsNullOrWhiteSpace(source))
            return;
        var bitmap = await Task.Run(() => Read(source));
        // Back on the UI thread; a newer address may have been set while this one was loading.
        if (bitmap != null && GetSource(image) == source)
            image.Source = bitmap;
    }

    private static async Task<Bitmap?> Read(string source)
    {
        try
        {
            if (source.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || source.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                return new Bitmap(new MemoryStream(await Http.GetByteArrayAsync(source)));
            if (source.StartsWith("avares://", StringComparison.OrdinalIgnoreCase))
            {
                using var asset = AssetLoader.Open(new Uri(source));
                return new Bitmap(asset);
            }
            return new Bitmap(source);
        }
        catch (Exception)
        {
            return null;
        }
    }
}
