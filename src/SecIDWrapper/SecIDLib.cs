/*
 * Declares the native functions exported by SecIDLibShim.dll for managed callers through P/Invoke,
 * along with the integer status codes that go with them. Every function returns an int status.
 * Further results come back through ref int parameters or through StringBuilder buffers that are
 * marshaled both in and out. Tokens are addressed by an integer index. The struct holds no
 * instance state, since all of its members are const or static.
 */
using System.Text;
using System.Runtime.InteropServices;


namespace SecIDWrapper
{
    public struct SecIDLib
	
	{
		#region ErrorDefs
		/// <summary>
		/// General status codes, where 0 means success; the values are not declared in numeric
		/// order, since ERR_UNSUPPORTED (14) comes before 10 to 13.
		/// </summary>
		public const int OK							= 0;
		public const int ERR_LOCKED					= 1;
		public const int ERR_INVALID_ARGS				= 2;
		public const int ERR_MEM_ALLOC					= 3;
		public const int ERR_FILE_NOT_FOUND			= 4;
		public const int ERR_FILE_FORMAT				= 5;
		public const int ERR_FILE_IO					= 6;
		public const int ERR_INDEX_OUT_OF_RANGE		= 7;
		public const int ERR_INDEX_UNUSED				= 8;
		public const int ERR_DECRYPT					= 9;
		public const int ERR_UNSUPPORTED				= 14;
		public const int ERR_DB_FULL					= 10;
		public const int ERR_WRONG_DEVICE_ID			= 11;
		public const int ERR_DUPLICATE_TOKEN			= 12;
		public const int ERR_DUPLICATE_NICKNAME		= 13;

		/// <summary>
		/// TSF parsing codes: success is 0 and every failure is negative, so a value below zero
		/// marks any failure.
		/// </summary>
		public const int PARSETSF_SUCCESS 							=  0;
		public const int PARSETSF_ERR 								= -1;
		public const int PARSETSF_ERR_PASSPHRASE_REQUIRED 			= -2;
		public const int PARSETSF_ERR_DEVID_REQUIRED 				= -3;
		public const int PARSETSF_ERR_DEVID_AND_PASSPHRASE_REQUIRED = -4;
		public const int PARSETSF_ERR_TYPO 						= -5;
		public const int PARSETSF_ERR_PASSWORD 					= -6;
		public const int PARSETSF_ERR_DEVID 						= -7;
		public const int PARSETSF_ERR_PASSPHRASE_TOO_LONG 			= -8;
		public const int PARSETSF_ERR_DECRYPT						= -9;

		/// <summary>
		/// These values, 1 and 2, match ERR_LOCKED and ERR_INVALID_ARGS, so a raw code must be read
		/// against the function that returned it.
		/// </summary>
		public const int CTKIP_ERROR								= 1;
		public const int	CTKIP_ERROR_CERTAUTH					= 2;

		#endregion

		#region TokenImport


		/// <summary>
		/// index is passed by reference, so the native side can both read and write it.
		/// </summary>
		[DllImport("SecIDLibShim.dll")]
		public static extern int SecIDAPI_TokenImportCTKIP(
			string			authData,
			string			provData,
			string			ctkipURL,
			ref int			index
			);



		/// <summary>
		/// For nickname, the marshaler passes a native buffer sized to the builder's capacity, so
		/// that capacity must be set large enough before the call.
		/// </summary>
		[DllImport("SecIDLibShim.dll")]
		public static extern int SecIDAPI_TokenImport(
			ref int			index,
			string			fileName,
			string			password,
			[In,Out] StringBuilder nickname
			);


		[DllImport("SecIDLibShim.dll")]
		public static extern int SecIDAPI_TokenImportTSF(
			ref int			index,
			string			tsfRecord,
			string			password
			);


		#endregion

		#region TokenInterface

		/// <summary>
		/// name and serial are filled in place and flags is written by reference, all for the token
		/// at index.
		/// </summary>
		[DllImport("SecIDLibShim.dll")]
		public static extern int SecIDAPI_TokenGetInfo(
			int				index,
			[In,Out] StringBuilder name,
			[In,Out] StringBuilder serial,
			ref int			flags
			);


		[DllImport("SecIDLibShim.dll")]
		public static extern int SecIDAPI_GetLicenseStatus(
			ref int status
			);

		[DllImport("SecIDLibShim.dll")]
		public static extern int SecIDAPI_SetLicenseStatus(
			int status
			);

		[DllImport("SecIDLibShim.dll")]
		public static extern int SecIDAPI_GetActiveToken(
			ref int			index
			);

 		[DllImport("SecIDLibShim.dll")]
		public static extern int SecIDAPI_SetActiveToken(
			int				index
			);



		/// <summary>
		/// The caller presizes passcode; secondsRemaining comes back by reference.
		/// </summary>
		[DllImport("SecIDLibShim.dll")]
		public static extern int SecIDAPI_GetPasscode(
			int				index,
			string			passphrase,
			int				offset,
			string			pin,
			[In,Out] StringBuilder passcode,
			ref int			secondsRemaining
			);



		[DllImport("SecIDLibShim.dll")]
		public static extern int SecIDAPI_TestPassphrase( 
			int				index,
			string			Passphrase
			);

 
		[DllImport("SecIDLibShim.dll")]
		public static extern int SecIDAPI_TokenDelete(
			int				index
			);

		[DllImport("SecIDLibShim.dll")]
		public static extern int SecIDAPI_TokenSetName(
			int				index,
			string			newName
			);



		[DllImport("SecIDLibShim.dll")]
		public static extern int SecIDAPI_TokenSetPassphrase( 
			int				index,
			string			oldPass,
			string			newPass
			);

		
		// returns the device id.
		[DllImport("SecIDLibShim.dll")]
		public static extern int SecIDAPI_GetDeviceId(
			    [In,Out] StringBuilder id
				);


		#endregion



	} // SecIDLib ...

} // namespace SecIDWrapper .....
