/*
 * Declares P/Invoke bindings to the native Opus library (opus.dll) for creating, configuring,
 * running and destroying encoders and decoders. On Windows players and the editor, constructing an
 * instance also makes sure that library can be found. The constructor appends the plugin folder to
 * the process PATH when it is absent. Because .NET loads a DllImport library on the first call
 * into it, an instance has to exist before any of the static extern methods is used. The extern
 * methods hold no state, so callers keep each returned handle and release it through the matching
 * destroy call.
 */
using UnityEngine;
using System;
using System.Runtime.InteropServices;
using VoiceCore;
using PelnoTia;
using System.Linq;
using Debug = UnityEngine.Debug;
using Application = UnityEngine.Application;
using RuntimePlatform = UnityEngine.RuntimePlatform;
using System.IO;


namespace PelnoTia.VoiceChat.Codec.Opus
{
	public class OpusApi
	{
        /// <summary>
        /// Static, so it is shared by all instances; each constructor overwrites it with the
        /// current platform.
        /// </summary>
        private static RuntimePlatform m_platform;

		#region コンストラクタ
		public OpusApi() // コンストラクタ
		{
            m_platform = Application.platform;

            // パスが通っているか調べる
            if (m_platform == RuntimePlatform.WindowsPlayer ||
                m_platform == RuntimePlatform.WindowsEditor)
            {
                // 現在の環境変数パスの取得
                string BeforePath = Environment.GetEnvironmentVariable("PATH");

                // PATHを確認
                // windows editor Applicationは実行環境中のassetディレクトリを返す
                // C:\lib\unitysample\Assets
                // Unityはこのディレクトリから
                // windows64bit
                // C:\lib\unitysample\Assets\Plugins\x86_64\opus.dll
                // をロードする。
                string CurrentDir = null;

                // The standalone player builds the plugin folder from the process working
                // directory, while the editor builds it from Application.dataPath plus Plugins.
                if (m_platform == RuntimePlatform.WindowsPlayer)
                {
                    // windows 64bitのカレントディレクトリ取得
                    CurrentDir = Environment.CurrentDirectory + Path.DirectorySeparatorChar +
                                    "Assets" + Path.DirectorySeparatorChar +
                                    "Plugins" + Path.DirectorySeparatorChar +
                    "x86_64";
                }
                else if (m_platform == RuntimePlatform.WindowsEditor)
                {
                    // windows editorのカレントディレクトリ取得
                    CurrentDir = UnityEngine.Application.dataPath + Path.DirectorySeparatorChar + "Plugins";
                }

                // PATHが設定されていなかったので設定する
                if (!BeforePath.Contains(CurrentDir))
                {
                    // The folder is appended with the platform path separator, so it is searched
                    // after every existing entry. The Contains check above is a plain substring
                    // test, so a PATH that already holds this text anywhere, even inside a longer
                    // path, is left as it is.
                    Environment.SetEnvironmentVariable("PATH", BeforePath + Path.PathSeparator + CurrentDir);
                }
            }
		}
		#endregion ~コンストラクタ
		
#region ネイティブ関数
			/// <summary>
			/// Returns a native encoder handle, or IntPtr.Zero with a negative code in error;
			/// libopus accepts Fs of 8000, 12000, 16000, 24000 or 48000 and channels of 1 or 2.
			/// </summary>
			[DllImport("opus.dll", EntryPoint = "opus_encoder_create", CallingConvention = CallingConvention.Cdecl)]
			internal static extern IntPtr opus_encoder_create(
			    Int32 Fs, 
			    Int32 channels, 
			    Int32 application, 
			    out Int32 error);

			[DllImport("opus.dll", EntryPoint = "opus_encoder_destroy", CallingConvention = CallingConvention.Cdecl)]
			internal static extern void opus_encoder_destroy(
			    IntPtr encoder);

			/// <summary>
			/// Three overloads bind the same variadic opus_encoder_ctl entry point: with no
			/// argument, with an Int32 value for setters, or with an out Int32 that receives a
			/// getter's result. Each returns an Opus status code that is zero on success.
			/// </summary>
			[DllImport("opus.dll", EntryPoint = "opus_encoder_ctl", CallingConvention = CallingConvention.Cdecl)]
			internal static extern int opus_encoder_ctl(
			    IntPtr st, 
			    OpusControl request);
			
			[DllImport("opus.dll", EntryPoint = "opus_encoder_ctl", CallingConvention = CallingConvention.Cdecl)]
			internal static extern int opus_encoder_ctl(
			    IntPtr st,
			    OpusControl request,
			    Int32 value);

			[DllImport("opus.dll", EntryPoint = "opus_encoder_ctl", CallingConvention = CallingConvention.Cdecl)]
			internal static extern int opus_encoder_ctl(
				IntPtr st,
				OpusControl request,
				out Int32 value);

			/// <summary>
			/// Returns the number of bytes written to data, or a negative error code; frame_size
			/// counts samples per channel.
			/// </summary>
			[DllImport("opus.dll", EntryPoint = "opus_encode", CallingConvention = CallingConvention.Cdecl)]
			internal static extern Int32 opus_encode(
				IntPtr st, 
				Int16[] pcm, 
				Int32 frame_size, 
				IntPtr data, 
				Int32 max_data_bytes);

			[DllImport("opus.dll", EntryPoint = "opus_encode_float", CallingConvention = CallingConvention.Cdecl)]
			internal static extern Int32 opus_encode_float(
			    IntPtr st, 
			    float[] pcm, 
			    Int32 frame_size, 
			    byte[] data, 
			    Int32 max_data_bytes);
			
			/// <summary>
			/// Takes the same rate and channel limits as the encoder; OpusDecoder casts the code
			/// written to error into CodecResult.
			/// </summary>
			[DllImport("opus.dll", EntryPoint = "opus_decoder_create", CallingConvention = CallingConvention.Cdecl)]
			internal static extern IntPtr opus_decoder_create(
				Int32 Fs, 
				Int32 channels, 
				out Int32 error);
			
			[DllImport("opus.dll", EntryPoint = "opus_decoder_destroy", CallingConvention = CallingConvention.Cdecl)]
			internal static extern void opus_decoder_destroy(
			    IntPtr decoder);

			[DllImport("opus.dll", EntryPoint = "opus_decode", CallingConvention = CallingConvention.Cdecl)]
			internal static extern Int32 opus_decode(
			    IntPtr st, 
			    byte[] data, 
			    Int32 len, 
			    byte[] pcm, 
			    Int32 frame_size, 
			    Int32 decode_fec);
			
			/// <summary>
			/// Writes up to frame_size samples per channel into pcm, interleaved, and returns the
			/// count decoded per channel or a negative error code. Setting decode_fec to 1 asks for
			/// the forward-error-correction data carried in this packet instead.
			/// </summary>
			[DllImport("opus.dll", EntryPoint = "opus_decode_float", CallingConvention = CallingConvention.Cdecl)]
			internal static extern Int32 opus_decode_float(
				IntPtr st, 
				byte[] data, 
				Int32 len, 
				float[] pcm, 
				Int32 frame_size, 
				Int32 decode_fec);

            [DllImport("opus.dll", EntryPoint = "opus_decoder_ctl", CallingConvention = CallingConvention.Cdecl)]
            internal static extern IntPtr opus_decoder_ctl(
                IntPtr st,
                OpusControl request);

			[DllImport("opus.dll", EntryPoint = "opus_decoder_ctl", CallingConvention = CallingConvention.Cdecl)]
			internal static extern IntPtr opus_decoder_ctl(
				IntPtr st,
				OpusControl request,
				out Int32 value);

#endregion ~ネイティブ関数

	}
}
