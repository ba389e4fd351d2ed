/*
 * Renders a string as a 256 by 256 QR code into a RawImage on the same object, adding the RawImage
 * when it is absent. Start encodes the inspector value unless Create has already produced a
 * texture.
 */
using UnityEngine;
using UnityEngine.UI;
using ZXing;
using ZXing.Common;
using ZXing.QrCode;

public class QRCodeGenerator : MonoBehaviour
{
    private RawImage rawImage;

    private Texture2D qrCodeTexture;

    public string value;

    void Awake()
    {
        rawImage = GetComponent<RawImage>();

        if (rawImage == null)
        {
            rawImage = gameObject.AddComponent<RawImage>();
        }
    }

    void Start()
    {
        if (!string.IsNullOrEmpty(value) && qrCodeTexture == null)
        {
            Create(value);
        }
    }

    public void Create(string text)
    {
        if (string.IsNullOrEmpty(text)) { return; }

        var width = 256;
        var height = 256;

        var writer = new ZXing.BarcodeWriter
        {
            Format = BarcodeFormat.QR_CODE,
            Options = new QrCodeEncodingOptions
            {
                Width = width,
                Height = height,
                Margin = 1
            }
        };

        // The writer returns one Color32 per pixel at the options' width and height, which matches
        // the texture below.
        var color32 = writer.Write(text);

        qrCodeTexture = new Texture2D(width, height);
        qrCodeTexture.SetPixels32(color32);
        // Apply uploads the pixels so the new texture shows its content.
        qrCodeTexture.Apply();

        rawImage.texture = qrCodeTexture;
    }
}
