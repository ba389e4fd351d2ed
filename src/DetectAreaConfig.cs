/*
 * Serializable settings: a scan rectangle as 0 to 1 screen fractions, point-merging limits, pixel
 * screen offsets, and a server IP and port.
 */
using System;

[Serializable]
public class DetectAreaConfig
{
    public float scan_rect_left = 0f;
    public float scan_rect_top = 0f;
    public float scan_rect_right = 1f;           
    public float scan_rect_bottom = 1f;   
    public int combine_closing_points_max = 10;
    public int combine_distance = 5;
    public int screen_offset_x = 0;
    public int screen_offset_y = 0;
    public string ip = "127.0.0.1";     
    public int port =3;
}
