/*
 * Makes an RSA key pair and decrypts byte arrays with its private half, either on the calling
 * thread or on worker threads. generate exports the key on one background thread, while decodeAsy
 * runs one decryption at a time on another and queues the rest, holding them while no key exists.
 * Each worker ends by passing a completion method to TimerUtils.delayCall. Those completion
 * methods clear the busy flags, raise onRSAGenerate or onRSADecode, and start the next queued
 * decryption.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Security.Cryptography;
using UnityEngine;
using System.Threading;

namespace common
{
public class RSAUtils
{
	private static RSAUtils _instance=null;
	public OnRSAGenerateHandler onRSAGenerate = null;
	private System.Security.Cryptography.RSAParameters _param;
	private System.Security.Cryptography.RSACryptoServiceProvider _rsaProvider;
    private System.Collections.Queue _decoderQueue = new System.Collections.Queue();
    private System.Threading.Thread _threadHandler = null;
    private System.Threading.Thread _decoderThreadHandler = null;
    private bool _isBusy = false;
    private bool _isBusyDecoder = false;
    private float _startTime = 0;

    private RSAOption _currentDecoder = null;
    public static RSAUtils getInstance()
	{
		if (_instance == null)
		{
			_instance = new RSAUtils();
		}
		return _instance;
	}

    /// <summary>
    /// Reports 1024 until a key has been made.
    /// </summary>
    public int keySize
    {
        get
        {
            if (_rsaProvider != null)
                return _rsaProvider.KeySize;
            return 1024;
        }
    }

    public void generate(int keysize = 1024)
    {
        if (_isBusy)
        {
            return;
        }
        // Starting a new key aborts the running decryption and empties the queue; payloads that
        // decodeAsy receives from here on wait for the new key.
        if (_isBusyDecoder)
            stopDecoderThread();
        _isBusy = true;
        _param = new RSAParameters();
        // Clearing param makes hasGeneratePara false until the worker exports the new key, and
        // that is what sends decodeAsy calls to the queue in the meantime.
        param = new RSAParameters();
        _rsaProvider = new RSACryptoServiceProvider(keysize);
        _startTime = Time.realtimeSinceStartup;
        if (_threadHandler == null)
        {
            _threadHandler = new Thread(generatePara);
            _threadHandler.IsBackground = true;
        }
        if (!_threadHandler.IsAlive)
            _threadHandler.Start();
    }

	/// <summary>
	/// Does the same export on the calling thread, without touching the busy flags, the queue or
	/// onRSAGenerate.
	/// </summary>
	public void generateSync(int keysize = 1024)
	{
		_rsaProvider = new RSACryptoServiceProvider(keysize);
		_param = _rsaProvider.ExportParameters(true);
		param = _rsaProvider.ExportParameters(false);
	}
    
    public bool isGenerating
    {
        get
        {
            return _isBusy;
        }
    }

    public bool hasGeneratePara
    {
        get
        {
            return param.Modulus != null && param.Modulus.Length != 0;
        }
    }
    
    private void generatePara(System.Object data)
    {
        Debug.Log("generate RSA para start");
        // The private parameters stay in _param, while param holds only the public half for
        // callers.
        _param = _rsaProvider.ExportParameters(true);
        param = _rsaProvider.ExportParameters(false);

        TimerUtils.getInstance().delayCall(onGenerateOver);
        Debug.Log("generate RSA para over");
    }
    private void onGenerateOver()
    {
        _isBusy = false;
        try
        {
            _threadHandler.Abort();
        }
        catch (System.Exception e)
        {
            Debug.Log(e);
        }
        Debug.Log(string.Format("generate RSA time:{0}", Time.realtimeSinceStartup - _startTime));
        _threadHandler = null;
        if (onRSAGenerate != null)
        {
            onRSAGenerate();
        }
        // Decryptions queued while the key was being made start here, one at a time.
        if (!_isBusyDecoder && _decoderQueue.Count > 0)
        {
            _currentDecoder = _decoderQueue.Dequeue() as RSAOption;
            beginDecoder();
        }

    }

    public void decodeAsy(byte[] data, System.Object token = null)
    {
        if (_isBusyDecoder || !hasGeneratePara)
        {
            _decoderQueue.Enqueue(new RSAOption(data,token));
            return;
        }
        _currentDecoder = new RSAOption(data,token);
        beginDecoder();
        
    }

    public byte[] decode(byte[] data)
    {
        // Synchronous path: a fresh provider gets the private parameters and decrypts with PKCS#1
        // v1.5 padding. Unlike the async path, a bad payload throws here, and a key from generate
        // or generateSync must exist first.
        System.Security.Cryptography.RSACryptoServiceProvider _rsa_provider = new System.Security.Cryptography.RSACryptoServiceProvider(_rsaProvider.KeySize);
        _rsa_provider.ImportParameters(_param);
        return _rsa_provider.Decrypt(data, false);
    }
    
    private void beginDecoder()
    {
        if (_isBusyDecoder) return;
        _isBusyDecoder = true;
        // _startTime is shared with generate, so the logged times measure whichever job started
        // last.
        _startTime = Time.realtimeSinceStartup;
        if (_decoderThreadHandler == null)
        {
            _decoderThreadHandler = new Thread(decodePara);
            _decoderThreadHandler.IsBackground = true;
        }
        if (!_decoderThreadHandler.IsAlive)
            _decoderThreadHandler.Start();
    }
    
    private void decodePara(System.Object data)
    {
        Debug.Log("decode RSA para start");

        System.Security.Cryptography.RSACryptoServiceProvider _rsa_provider = new System.Security.Cryptography.RSACryptoServiceProvider(_rsaProvider.KeySize);
        _rsa_provider.ImportParameters(_param);

        // A payload that is corrupt or for another key is handed on as null, so the queue goes on.
        byte[] outBPara = null;
        try
        {
            outBPara = _rsa_provider.Decrypt(_currentDecoder.data, false);
        }
        catch (CryptographicException)
        {
        }
        _currentDecoder.data = outBPara;

        Debug.Log("decode RSA para over");

        TimerUtils.getInstance().delayCall(onDecoderOver);
    }
    
    private void onDecoderOver()
    {
        _isBusyDecoder = false;
        try
        {
            _decoderThreadHandler.Abort();
        }
        catch (System.Exception e)
        {
            Debug.Log(e);
        }
        Debug.Log(string.Format("decode RSA time:{0}", Time.realtimeSinceStartup - _startTime));
        _decoderThreadHandler = null;
        if (onRSADecode != null && _currentDecoder!=null)
        {
            // The data passed here is the plaintext, or null if decryption failed.
            onRSADecode(_currentDecoder.data, _currentDecoder.param);
        }

        if (_decoderQueue.Count > 0)
        {
            _currentDecoder = _decoderQueue.Dequeue() as RSAOption;
            beginDecoder();
        }
        else
        {
            _currentDecoder = null;
        }
    }

    private void stopDecoderThread()
    {
        _isBusyDecoder = false;
        if (_decoderQueue.Count>0)
        {
            _decoderQueue.Clear();
        }
        _currentDecoder = null;
        if (_decoderThreadHandler!=null && _decoderThreadHandler.IsAlive)
        {
            try
            {
                _decoderThreadHandler.Abort();
            }
            catch (Exception e)
            {
                Debug.Log(e);
            }
            _decoderThreadHandler = null;
        }
    }

    public OnRSADecryptHandler onRSADecode = null;

    /// <summary>
    /// Public half of the key; the setter is private, so only generation in this class changes it.
    /// </summary>
    public RSAParameters param { get; private set; }
}
}
