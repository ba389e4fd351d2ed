/*
 * Loads sprites and other assets from an asset bundle file next to the application's data folder.
 * The bundle is opened on first use and kept in a static field for the rest of the run. The number
 * sprite sheet is cached after its first load, and head sprites are looked up by formatting their
 * number into an asset path.
 */
using System;
using UnityEngine;

public class ResourceUtils
{
    static AssetBundle freeBundle;
    const string DYNAMIC_PATH = "assetbundle/dynamics.assetbundle";//全部小写
    const string CARD_PATH = "assetbundle/card.assetbundle";//全部小写
    public const string NUMBER_GRAY = "Assets/resource/dynamics/spritesheets/number_gray.png";
    static Sprite[] numberSprites;
    public const string HEAD_PATH = "Assets/resource/dynamics/head/{0}.jpg";
    public const string FIRST_PATH = "Assets/resource/dynamics/text/firstname.txt";//不是全部小写，是首字母小写
    public const string LAST_PATH = "Assets/resource/dynamics/text/lastname.txt";//不是全部小写，是首字母小写

    public const string AUDIO_FMT = "Assets/resource/dynamics/audio/{0}";
    public const string AUDIO_SOUND_FMT = "Assets/resource/dynamics/audio/sound/{0}";
    public const string LOGIN = "login.ogg";
    public const string HALL = "hall.ogg";
    public const string SCENE = "scene.ogg";


    /// <summary>
    /// This is one shared static parameter object, so changes made through it are seen by every
    /// later user.
    /// </summary>
    public static SceneTipParams loadSceneParams = new SceneTipParams("正在进入游戏...", 100, -1f);

    public static T getResFromFreePath<T>(string path) where T : UnityEngine.Object
    {
        checkAndLoadFreePathBundle();
        return freeBundle.LoadAsset<T>(path);
    }

    public static object getResFromBundle<T>(string path, AssetType freeOrCard)
    {
        AssetBundle target = null;
        if (freeOrCard == AssetType.free) {
            target = freeBundle;
            if (target == null)
            {
                // Only the free type picks a bundle, which is loaded on demand when it is not yet
                // open.
                checkAndLoadFreePathBundle();
                target = freeBundle;
            }
        }
        return target.LoadAsset(path, typeof(T));
    }

    /// <summary>
    /// 加载目录下的图片，数字图片
    /// </summary>
    /// <param name="path"></param>
    /// <returns></returns>
    public static Sprite[] getSpriteFromFreePath(string path)
    {
        checkAndLoadFreePathBundle();
        object[] objs = freeBundle.LoadAssetWithSubAssets(path, typeof(object));
        // The first returned object is skipped and the rest are cast to Sprite, with non-sprites
        // becoming null, so 11 loaded objects give a 10-entry array.
        int fromIndex = 1;
        Sprite[] sprites = new Sprite[objs.Length - fromIndex];
        for (int i = fromIndex; i < objs.Length; i++)
        {
            Sprite sprite = objs[i] as Sprite;
            sprites[i - fromIndex] = sprite;
        }
        return sprites;
    }

    static void checkAndLoadFreePathBundle()
    {
        // A failed load is shown as a two-second tip and leaves freeBundle null, so the next call
        // tries again.
        if (freeBundle == null)
        {
            string url = getFreePath;
            try
            {
                freeBundle = AssetBundle.LoadFromFile(url);
            }
            catch (Exception err)
            {
                TipView.ShowTextTip(err.Message, 2f);
            }
        }
    }

    public static string getFreePath
    {
        get
        {
            return getBundlePath(DYNAMIC_PATH);
        }
    }
    public static string getCardPath
    {
        get
        {
            return getBundlePath(CARD_PATH);
        }
    }

    public static string getBundlePath(string fileName)
    {
        // The path goes one folder above Application.dataPath, as in
        // "<dataPath>/../assetbundle/card.assetbundle".
        return Application.dataPath + "/../" + fileName;
    }


    /// <summary>
    /// 字符图片
    /// </summary>
    public static Sprite[] numbers
    {
        get
        {
            if (numberSprites == null)
            {
                numberSprites = getSpriteFromFreePath(NUMBER_GRAY);
            }
            return numberSprites;
        }
    }

    public static Sprite getHeadSprite(uint headNumber)
    {
        // headNumber fills the {0} in HEAD_PATH; for example, 7 gives ".../head/7.jpg".
        return getResFromFreePath<Sprite>(string.Format(HEAD_PATH, headNumber));
    }

    public static void log4Test() 
    {
    }
}
