/*
 * Holds an account id, an access token and a social-login flag as user data, with default values
 * and a field-by-field copy for cloning.
 */
using System;

namespace NorneRel.Account
{
	/// <summary>
	/// Passport data.
	/// </summary>
	public class PassportData : IUserData, ICloneable
	{
		public string AccountId;
		public string AccessToken;
		public bool IsSocialLogin;

		public void GenerateDefaultData ()
		{
			AccountId = "NoId";
			AccessToken = string.Empty;
			// The defaults flag the data as a social login, even though the id is a placeholder
			// and the token is empty.
			IsSocialLogin = true;
		}
		
		public object Clone ()
		{
			return new PassportData ()
			{
				AccountId = AccountId,
				AccessToken = AccessToken,
				IsSocialLogin = IsSocialLogin
			};
		}
	}
}
