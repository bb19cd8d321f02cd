using System;
using System.Threading;

// An ASCOM client's part, on one of the two camera drivers:
//   AscomClient 001|002 setup                       shows the driver's setup dialog
//   AscomClient 001|002 BIN X Y WIDTH HEIGHT SECONDS  takes an exposure and prints what it read
static class Program
{
    [STAThread]
    static int Main(string[] args)
    {
        Type type = args[0] == "001" ? typeof(ASCOM.MivaRa.Camera) : typeof(ASCOM.JallaVex.Camera);
        // Registration calls this when the driver is installed.
        type.GetMethod("RegisterASCOM").Invoke(null, new object[] { type });
        dynamic camera = Activator.CreateInstance(type);
        if (args[1] == "setup")
        {
            camera.SetupDialog();
            return 0;
        }
        try
        {
            camera.Connected = true;
        }
        catch (Exception e)
        {
            Console.WriteLine("no camera: " + e.Message);
            return 1;
        }
        Console.WriteLine(camera.Description);
        camera.BinX = short.Parse(args[1]);
        camera.BinY = short.Parse(args[1]);
        camera.StartX = int.Parse(args[2]);
        camera.StartY = int.Parse(args[3]);
        camera.NumX = int.Parse(args[4]);
        camera.NumY = int.Parse(args[5]);
        camera.StartExposure(double.Parse(args[6], System.Globalization.CultureInfo.InvariantCulture), true);
        while (!camera.ImageReady)
            Thread.Sleep(50);
        int[,] image = (int[,])camera.ImageArray;
        double sum = 0;
        foreach (int v in image)
            sum += v;
        Console.WriteLine("image: " + image.GetLength(0) + " x " + image.GetLength(1) + ", mean " + (sum / image.Length).ToString("F1"));
        if (camera.CanSetCCDTemperature)
            Console.WriteLine("temperature: " + camera.CCDTemperature.ToString("F1") + ", cooler on: " + camera.CoolerOn);
        camera.Connected = false;
        return 0;
    }
}
