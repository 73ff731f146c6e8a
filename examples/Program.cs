// Example: uses the library's public API against the native stand-in.
using Basler.Pylon;
using Basler.Pylon.Internals;

Console.WriteLine($"Mono8: {PixelType.Mono8.BitPerPixel()} bits per pixel, mono: {PixelType.Mono8.IsMono()}");
Console.WriteLine($"RGB8packed: {PixelType.RGB8packed.SamplesPerPixel()} samples per pixel, color: {PixelType.RGB8packed.IsColorImage()}");

foreach (ICameraInfo camera in new TlFactory().EnumerateDevices())
    Console.WriteLine($"Camera: {camera["FriendlyName"]} ({camera[TransportLayerInfoKey.DeviceType]})");

// Open the first camera and set a parameter.
using (var camera = new Camera())
{
    camera.Open();
    var width = camera.Parameters[new IntegerName("Width")];
    width.SetValue(width.GetMaximum());
    Console.WriteLine($"{camera.CameraInfo["FriendlyName"]}: Width set to {width.GetValue()}");

    // Write a file on the camera and read it back.
    using (var file = new FileAdapterStream(camera, "UserData", FileAccess.Write))
        file.Write("Hello camera"u8);
    using (var reader = new StreamReader(new FileAdapterStream(camera, "UserData", FileAccess.Read)))
        Console.WriteLine($"Camera file UserData: {reader.ReadToEnd()}");
}
