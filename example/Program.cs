using System;
using System.Text;
using Talnezo.Xeneth;

// Lists the cameras, opens the first, and prints its geometry and a few pixels of one frame.
StringBuilder list = new StringBuilder(1024);
XCamera.GetDeviceList(list);
Console.WriteLine("Cameras: " + list);

XCamera camera = new XCamera(list.ToString().Split(',')[0]);
Console.WriteLine("Size: {0} x {1}, {2} bits", camera.Width, camera.Height, camera.BitSize);

ushort[] frame = new ushort[camera.FrameSize / 2];
camera.StartCapture();
camera.GetFrame(FrameType.Native, XGetFrameFlags.Blocking, frame, camera.FrameSize);
camera.StopCapture();
Console.WriteLine("First pixels: " + string.Join(" ", frame[..8]));
Console.WriteLine("Last pixel: " + frame[frame.Length - 1]);
camera.Close();
