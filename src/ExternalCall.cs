/*
 * Declares native entry points in two libraries, one for radar and one for an infrared camera,
 * each exposing the same open, close and set-argument calls keyed by a device index. Opening
 * registers a Cdecl callback that receives a detectAreaPoints struct, whose x and y are raw
 * unmanaged pointers paired with a length count.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

public class ExternalCall
{
    [StructLayout(LayoutKind.Sequential)]
    public struct detectAreaPoints {
        public int devId;       
        public IntPtr x;         
        public IntPtr y;         
        public int length;        
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct DetectAreaLocalPoints
    {
        public int devId;
        public Vector2[] points;
    }

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void pCallbackDetectedMoving(detectAreaPoints points);
    
    [DllImport("mivonex_radar", EntryPoint = "wh_kem_OpenRadarDetectMove")]
    public static extern int wh_kem_OpenRadarDetectMove(int radarIndex, pCallbackDetectedMoving pcallback);

    [DllImport("mivonex_radar", EntryPoint = "wh_kem_CloseRadarDetectMove")]
    public static extern int wh_kem_CloseRadarDetectMove(int radarIndex);

    [DllImport("mivonex_radar", EntryPoint = "wh_kem_SetRadarDetectArg")]
    public static extern int wh_kem_SetRadarDetectArg(int radarIndex,  int x1, int y1, int x2, int y2, int x3, int y3, int x4, int y4, int out_width, int out_height);

    [DllImport("mivonex_irdetect", EntryPoint = "wh_kem_OpenIrCamDetectMove")]
    public static extern int wh_kem_OpenIrCamDetectMove(int cameraIndex, pCallbackDetectedMoving pcallback);

    [DllImport("mivonex_irdetect", EntryPoint = "wh_kem_CloseIrCamDetectMove")]
    public static extern int wh_kem_CloseIrCamDetectMove(int cameraIndex);

    [DllImport("mivonex_irdetect", EntryPoint = "wh_kem_SetIrCamDetectArg")]
    public static extern int wh_kem_SetIrCamDetectArg(int cameraIndex, int x1, int y1, int x2, int y2, int x3, int y3, int x4, int y4, int out_width, int out_height);
}
