/*
 * Checks that every file returned by GetReferencedAssembliesRecursive for an assembly carries an
 * Authenticode signature whose certificate public key matches the configured key, and that Windows
 * WinVerifyTrust accepts that signature. The key comparison runs first and is cheap. Only files
 * that pass it reach the native trust call, which gets its file description through unmanaged
 * memory that the method allocates and frees itself.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace AX.Verifier.Win
{
	internal sealed class WinVerifier : IVerifier
	{
		private const int NoUi = 2;
		private const int ChoiceFile = 1;
		private static readonly Guid GenericVerifyV2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");
		/// <summary>
		/// Compared with ordinal equality to the certificate key written as lowercase two-digit hex
		/// bytes joined by single spaces (bytes 0x30, 0x82 give "30 82"), so case and spacing must
		/// match exactly.
		/// </summary>
		private readonly string publicKey;

		public WinVerifier(string publicKey)
		{
			this.publicKey = publicKey;
		}

		public (bool isValid, string error) CheckReferencedAssembliesAreSignedWithCorrectCertificate(Assembly assembly)
		{
			// A null argument falls back to the entry assembly. ToList checks every file, so the
			// error names all failing files, not just the first.
			var invalidFiles = (assembly ?? Assembly.GetEntryAssembly())!.GetReferencedAssembliesRecursive()
				.Where(file => !IsSignedWithPublicKey(file))
				.ToList();
			return invalidFiles.Count == 0
				? (true, null)
				: (false, "not signed with the expected certificate: " + string.Join(", ", invalidFiles));
		}

		private bool IsSignedWithPublicKey(string file)
		{
			try
			{
				// An unsigned file makes CreateFromSignedFile throw a CryptographicException,
				// which counts here as not signed; other exceptions reach the caller. Because of
				// the &&, WinVerifyTrust runs only once the key has matched.
				var key = X509Certificate.CreateFromSignedFile(file).GetPublicKey();
				return string.Join(" ", key.Select(b => b.ToString("x2"))) == publicKey && IsSignatureValid(file);
			}
			catch (CryptographicException)
			{
				return false;
			}
		}

		private static bool IsSignatureValid(string file)
		{
			var fileInfo = new WinTrustFileInfo { Size = Marshal.SizeOf<WinTrustFileInfo>(), FilePath = file };
			// The file info goes to unmanaged memory because WinTrustData refers to it by pointer.
			// StructureToPtr also allocates a native copy of FilePath, so DestroyStructure must
			// free that before FreeHGlobal frees the block.
			var fileInfoPointer = Marshal.AllocHGlobal(fileInfo.Size);
			Marshal.StructureToPtr(fileInfo, fileInfoPointer, false);
			try
			{
				// The fields left at zero take WinTrust's zero defaults. UnionChoice tells
				// WinTrust that File points to a file info.
				var data = new WinTrustData { Size = Marshal.SizeOf<WinTrustData>(), UiChoice = NoUi, UnionChoice = ChoiceFile, File = fileInfoPointer };
				// Only zero means trusted; any nonzero code gives false.
				return WinVerifyTrust(IntPtr.Zero, GenericVerifyV2, ref data) == 0;
			}
			finally
			{
				Marshal.DestroyStructure<WinTrustFileInfo>(fileInfoPointer);
				Marshal.FreeHGlobal(fileInfoPointer);
			}
		}

		[DllImport("wintrust.dll", CharSet = CharSet.Unicode)]
		private static extern int WinVerifyTrust(IntPtr window, [MarshalAs(UnmanagedType.LPStruct)] Guid action, ref WinTrustData data);

		/// <summary>
		/// The field order and types must match the native WINTRUST_FILE_INFO, because WinTrust
		/// reads the fields by offset.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		private struct WinTrustFileInfo
		{
			public int Size;
			public string FilePath;
			public IntPtr File;
			public IntPtr KnownSubject;
		}

		/// <summary>
		/// The field order and types must match the native WINTRUST_DATA, because WinTrust reads
		/// the fields by offset and checks Size.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct WinTrustData
		{
			public int Size;
			public IntPtr PolicyCallbackData;
			public IntPtr SipClientData;
			public int UiChoice;
			public int RevocationChecks;
			public int UnionChoice;
			public IntPtr File;
			public int StateAction;
			public IntPtr StateData;
			public IntPtr UrlReference;
			public int ProviderFlags;
			public int UiContext;
			public IntPtr SignatureSettings;
		}
	}
}
