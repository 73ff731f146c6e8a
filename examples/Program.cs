// Example: uses the library's public API against the native stand-in.
using Basler.Pylon;
using Basler.Pylon.Internals;

var rgb = PixelType.RGB8packed;
Console.WriteLine($"{rgb}: {rgb.BitPerPixel()} bits, {rgb.SamplesPerPixel()} samples per pixel, color: {rgb.IsColorImage()}");

foreach (ICameraInfo info in new TlFactory().EnumerateDevices())
    Console.WriteLine($"Camera: {info["FriendlyName"]} ({info[TransportLayerInfoKey.DeviceType]})");

// Open the first camera and set a parameter.
using var camera = new Camera();
camera.Open();
var width = camera.Parameters[new IntegerName("Width")];
width.SetValue(width.GetMaximum());
Console.WriteLine($"{camera.CameraInfo["FriendlyName"]}: Width set to {width.GetValue()}");

// Grab a few images; grabbing stops by itself after the third.
camera.StreamGrabber.Start(3);
while (camera.StreamGrabber.IsGrabbing)
{
    using IGrabResult result = camera.StreamGrabber.RetrieveResult(1000, TimeoutHandling.ThrowException);
    Console.WriteLine($"Image {result.GetImageNumber()}: {result.Width} x {result.Height} {result.PixelTypeValue}");
}

// Convert one image to BGRA8packed and save it as a BMP file.
using (IGrabResult grabbed = camera.GrabOne(1000))
using (var converter = new ImageFormatConverter { OutputPixelFormat = PixelType.BGRA8packed })
{
    var path = Path.Combine(Path.GetTempPath(), "example.bmp");
    ImagePersistence.Save(ImageFileFormat.Bmp, path, converter.Convert(grabbed));
    Console.WriteLine($"Saved a {converter.OutputPixelFormat} image to {path}");
}

// Grab a compressed image and decompress it.
camera.Parameters[new EnumName("ImageCompressionMode")].SetValue("On");
using (IGrabResult compressed = camera.GrabOne(1000))
using (var decompressor = new ImageDecompressor(ImageDecompressor.GetCompressionDescriptor(camera)))
{
    var image = new byte[ImageDecompressor.GetImageSizeForDecompression(camera)];
    decompressor.DecompressImage(image, compressed);
    Console.WriteLine($"Compressed image of {compressed.GetPayloadSize()} bytes decompressed to {image.Length} bytes");
}

// Write a file on the camera and read it back.
using (var file = new FileAdapterStream(camera, "UserData", FileAccess.Write))
    file.Write("Hello camera"u8);
using (var reader = new StreamReader(new FileAdapterStream(camera, "UserData", FileAccess.Read)))
    Console.WriteLine($"Camera file UserData: {reader.ReadToEnd()}");
