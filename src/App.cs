/*
 * Holds a file, a directory and a bitmap in static fields that any code in the process can read or
 * replace.
 */
using Java.IO;

using Android.App;
using Android.OS;
using Android.Provider;
using Android.Graphics;
using Android.Runtime;
using Android.Support.V4.Content;
using Android.Widget;
using Android.Content;
using Android.Util;

public static class App
{
    public static File _file;
    public static File _dir;
    public static Bitmap bitmap;
}
