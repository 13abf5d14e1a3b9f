#region Using

using System;
using System.Runtime.CompilerServices;
using DeployLX.Licensing.v4;

#endregion

namespace Norroza.Licensing
{
	/// <summary>
	/// A wrapper around the DeployLX Licensing library to provide convenient licensing calls.
	/// </summary>
	public class NorrozaLicenseManager
	{
		#region Fields
		/// <summary>
		/// Null until the first validation succeeds, and reset to null by ClearLicenseCache so the
		/// next validation runs again.
		/// </summary>
		private SecureLicense _license;
		/// <summary>
		/// Filled lazily by GetLicenseInfo and never cleared with the licence, so it can keep
		/// values from an earlier licence.
		/// </summary>
		private LicenseInfo _info;
		#endregion

		#region Constructor

		/// <summary>
		/// Private so the only instance is the one Singleton creates through reflection.
		/// </summary>
		private NorrozaLicenseManager () {}
		#endregion

		#region Public Static Methods

		/// <summary>
		/// Returns the singleton instance of the manager.
		/// </summary>
		/// <returns></returns>
		public static NorrozaLicenseManager GetInstance ()
		{
			return Singleton<NorrozaLicenseManager>.Instance;
		}

		/// <summary>
		/// Deactivates the created license.
		/// </summary>
		/// <returns></returns>
		public static string[] Invalidate ()
		{
			return GetInstance ().InvalidateLicense ();
		}

		/// <summary>
		/// Clears the cache and re-validates the license.
		/// </summary>
		public static void ReValidate ()
		{
			ReValidate (null);
		}

		/// <summary>
		/// Clears the cache and re-validates the license using the instance.
		/// </summary>
		/// <param name="instance"></param>
		public static void ReValidate (object instance)
		{
			ReValidate (instance, null);
		}

		/// <summary>
		/// Clears the cache and re-validates the license using either the instance or the type.
		/// </summary>
		/// <param name="instance"></param>
		/// <param name="type"></param>
		public static void ReValidate (object instance, Type type)
		{
			ReValidate (instance, type, true);
		}

		/// <summary>
		/// Clears the cache and re-validates the license using the given parameters.
		/// </summary>
		/// <param name="instance"></param>
		/// <param name="type"></param>
		/// <param name="showForms"></param>
		public static void ReValidate (object instance, Type type, bool showForms)
		{
			ReValidate (instance, type, null, showForms);
		}

		/// <summary>
		/// Clears the cache and re-validates the license using the given paramters.
		/// </summary>
		/// <param name="instance"></param>
		/// <param name="type"></param>
		/// <param name="invalidCallback"></param>
		public static void ReValidate (object instance, Type type, InvalidLicenseCallback invalidCallback)
		{
			ReValidate (instance, type, invalidCallback, true);
		}

		/// <summary>
		/// Clears the cache and re-validates the license using the given paramters.
		/// </summary>
		/// <param name="instance"></param>
		/// <param name="type"></param>
		/// <param name="invalidCallback"></param>
		/// <param name="showForms"></param>
		public static void ReValidate (object instance, Type type, InvalidLicenseCallback invalidCallback, bool showForms)
		{
			// The cache is cleared first, otherwise ValidateLicense would see the stored licence
			// and skip the check.
			GetInstance().ClearLicenseCache ();
			Validate (instance, type, invalidCallback, showForms);
		}

		/// <summary>
		/// This is the standard validate method.  Uses the manager itself as the request object.
		/// </summary>
		public static void Validate ()
		{
			Validate (null);
		}

		/// <summary>
		/// Uses the given instance as the request object parameter on the call to validate.
		/// </summary>
		/// <param name="instance"></param>
		public static void Validate (object instance)
		{
			Validate (instance, null);
		}

		/// <summary>
		/// Uses either the instance or type as the request object.
		/// </summary>
		/// <param name="instance"></param>
		/// <param name="type"></param>
		public static void Validate (object instance, Type type)
		{
			Validate (instance, type, true);
		}

		/// <summary>
		/// Uses the instance or type as the request object and allows
		/// showing of forms for validation.
		/// </summary>
		/// <param name="instance"></param>
		/// <param name="type"></param>
		/// <param name="showForms"></param>
		public static void Validate (object instance, Type type, bool showForms)
		{
			Validate (instance, type, null, showForms);
		}

		/// <summary>
		/// Uses the instance or type as the request object and
		/// uses the callback ffor an invalid license check.
		/// </summary>
		/// <param name="instance"></param>
		/// <param name="type"></param>
		/// <param name="invalidCallback"></param>
		public static void Validate (object instance, Type type, InvalidLicenseCallback invalidCallback)
		{
			Validate (instance, type, invalidCallback, true);
		}

		/// <summary>
		/// Uses the instance or the type to pass the validation request creator in the license.  If an invalid
		/// callback is given, then an exception thrown within the scope here is passed as the callback
		/// argument; otherwise it is rethrown.  Allows the showing of forms for information.
		/// </summary>
		/// <param name="instance"></param>
		/// <param name="type"></param>
		/// <param name="invalidCallback"></param>
		/// <param name="showForms"></param>
		public static void Validate (object instance, Type type, InvalidLicenseCallback invalidCallback, bool showForms)
		{
			// Only exceptions thrown here reach the callback; the callback's own exceptions
			// propagate to the caller.
			try
			{
				GetInstance ().ValidateLicense (instance, type, showForms);
			}
			catch (Exception ex)
			{
				if (invalidCallback != null)
				{
					invalidCallback (ex);
				}
				else
				{
					// Bare throw keeps the original stack trace of the licensing failure.
					throw;
				}
			}
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Deactivates the license.
		/// </summary>
		/// <returns></returns>
		private string[] InvalidateLicense ()
		{
			// Make sure we always have a license object that we are dealing with
			if (_license == null)
			{
				// The Type is passed as the instance argument, so it becomes the request object;
				// with no callback a failed validation throws here before deactivation.
				Validate (GetType ());
			}

			// Keeps a non-null empty array as the starting value of errors.
			string[] errors = new string[0];

			try
			{
				// Deactivation is done once, against the current licence with this manager as the
				// request object.
				SecureLicenseManager.Deactivate (_license, this, null, null, out errors);
				SecureLicenseManager.ResetCacheForLicense (_license);
			}
			finally
			{
				// Activation data is cleared even if deactivation or the cache reset throws.
				_license.ClearSerialNumbersAndActivationData (true);
			}

            // The licence is disposed but _license keeps the reference, so later validation calls
            // still see a non-null licence and do not validate again.
            _license.Dispose ();

            return errors;
		}

		/// <summary>
		/// Clears the license cache.
		/// </summary>
        private void ClearLicenseCache ()
        {
            if (_license != null)
            {
                // The library cache is reset before disposing so the next Validate gets a fresh
                // licence, not a cached one.
                SecureLicenseManager.ResetCacheForLicense(_license);
				_license.Dispose ();
                _license = null;
            }
        }

		/// <summary>
		/// Gets the license information for the created license.
		/// </summary>
		/// <returns></returns>
		private LicenseInfo GetLicenseInfo ()
		{
			// IsSet is false in the default struct, which marks the info as not yet read; with no
			// licence the default values are returned.
			if (!_info.IsSet && _license != null)
			{
				_info = new LicenseInfo ();
				_info.IsTrial = _license.IsTrial;
				_info.IsActivated = _license.IsActivated;
				_info.IsSet = true;
			}

			return _info;
		}
			
		/// <summary>
		/// Validates the license with the instance or type.
		/// </summary>
		/// <param name="instance"></param>
		/// <param name="type"></param>
		/// <param name="showForms"></param>
		private void ValidateLicense (object instance, Type type, bool showForms)
		{
			// A stored licence makes this a no-op, so later calls with different instance, type or
			// showForms have no effect until the cache is cleared.
			if (_license == null)
			{
				LicenseValidationRequestInfo info = new LicenseValidationRequestInfo ();
				info.DontShowForms = !showForms;

				// The type argument is never used; only the instance, or this manager when null,
				// is the request object.
				if (instance == null)
				{
					instance = this;
				}

				_license = SecureLicenseManager.Validate (instance, null, info);
			}
		}

		#endregion

		#region Public Delegates

		/// <summary>
		/// Callback for an invalid license exception.
		/// </summary>
		/// <param name="ex"></param>
		public delegate void InvalidLicenseCallback(Exception ex);
		#endregion
	}
}
