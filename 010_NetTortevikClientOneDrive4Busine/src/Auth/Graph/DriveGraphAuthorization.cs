/*
 * Implements IDriveAuthorization by handing each call to a OneDrive authorization object chosen
 * from the service type, then converting the results back. Graph2, also named Edu, selects
 * OneDrivePublicGraphAuthorization, and every other value selects OneDriveGraphAuthorization.
 * Response and display types are cast to the OneDrive enums by numeric value. Each token method
 * takes the inner response's Data, converts it with TokenExt, and wraps it in a new
 * OneDrive4BusinessResponse.
 */
using System;
using Net.Tortevik.Client.Common.Auth;
using Net.Tortevik.Client.OneDrive.Business.Auth;
using Net.Tortevik.Client.OneDrive.Business.Auth.Graph;
using Net.Tortevik.Client.OneDrive4Business.Business.Auth.Graph.Ext;
using Net.Tortevik.Client.OneDrive4Business.Business.Interaction;
using Net.Tortevik.Client.OneDrive4Business.Business.Model;

namespace Net.Tortevik.Client.OneDrive4Business.Business.Auth.Graph
{
    public class DriveGraphAuthorization : IDriveAuthorization 
    {
        #region Private Fields

        /// <summary>
        /// Chosen once in the constructor and never replaced, so an instance stays bound to one
        /// service type.
        /// </summary>
        private readonly IOneDriveAuthorization _oneDriveGraphAuthorization;

        #endregion


        #region Ctor

        public DriveGraphAuthorization(IAuthData authData, OneDriveForBusinessServiceType serviceType)
        {
	        if (serviceType == OneDriveForBusinessServiceType.Graph2)
			{
				_oneDriveGraphAuthorization = new OneDrivePublicGraphAuthorization(authData);
			}
			else
			{
				_oneDriveGraphAuthorization = new OneDriveGraphAuthorization(authData);
			}
        }


        #endregion


		#region IDriveAuthorization Members

		/// <summary>
		/// new DriveDisplayType?() is null, the same default the interface declares.
		/// </summary>
		public Uri GetAuthorizationUri(string state, DriveResponseType responseType = DriveResponseType.Code, DriveDisplayType? displayType = new DriveDisplayType?(), string locale = null)
		{
			return _oneDriveGraphAuthorization.GetAuthorizationUri(state, (OneDriveResponseType)responseType, (OneDriveDisplayType?)displayType, locale);
		}

		public OneDrive4BusinessResponse<DriveTokenInfo> ConfirmAuthorization(string code)
		{
			var oneDriveTokenInfoResponse = _oneDriveGraphAuthorization.ConfirmAuthorization(code);
			// Only the converted Data reaches the new response, since it is built from the token
			// alone.
			return new OneDrive4BusinessResponse<DriveTokenInfo>(oneDriveTokenInfoResponse.Data.ToDriveTokenInfo());
		}

		public OneDrive4BusinessResponse<DriveTokenInfo> RefreshToken(DriveTokenInfo tokenInfo)
		{
			// The token is converted to OneDriveTokenInfo for the inner call, and the result is
			// converted back.
			var oneDriveTokenInfoResponse = _oneDriveGraphAuthorization.RefreshToken(tokenInfo.ToOneDriveTokenInfo());
			return new OneDrive4BusinessResponse<DriveTokenInfo>(oneDriveTokenInfoResponse.Data.ToDriveTokenInfo());
		}

		public OneDrive4BusinessResponse<DriveTokenInfo> RefreshToken(string refreshToken)
		{
			var oneDriveTokenInfoResponse = _oneDriveGraphAuthorization.RefreshToken(refreshToken);
			return new OneDrive4BusinessResponse<DriveTokenInfo>(oneDriveTokenInfoResponse.Data.ToDriveTokenInfo());
		}

		#endregion
	}
}
