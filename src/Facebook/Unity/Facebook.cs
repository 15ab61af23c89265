/*
 * Declares result interfaces, callback delegates and option enums for a Facebook SDK binding,
 * along with mobile and Android call interfaces and a small integer grid coordinate. Every result
 * interface extends IResult, so a FacebookDelegate<T> callback can be typed to the specific result
 * it receives. VectorInt2 sits outside the namespaces and is the type the tiles use for button and
 * teleport targets.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

#region facebook

namespace Facebook.Unity
{
	public interface IAppLinkResult : IResult
	{
		string Url { get; }

		string TargetUrl { get; }

		string Ref { get; }

		IDictionary<string, object> Extras { get; }
	}

	public interface IAppInviteResult : IResult
	{
	}

	public interface IAppRequestResult : IResult
	{
		string RequestID { get; }

		IEnumerable<string> To { get; }
	}

	public interface IGraphResult : IResult
	{
		IList<object> ResultList { get; }

		UnityEngine.Texture2D Texture { get; }
	}

	public interface IGroupCreateResult : IResult
	{
		string GroupId { get; }
	}

	internal interface IInternalResult : IResult
	{
		string CallbackId { get; }
	}

	public interface ILoginResult : IResult
	{
		AccessToken AccessToken { get; }
	}

	public interface IResult
	{
		string Error { get; }

		IDictionary<string, object> ResultDictionary { get; }

		string RawResult { get; }

		bool Cancelled { get; }
	}

	public interface IShareResult : IResult
	{
		string PostId { get; }
	}

	/// <summary>
	/// The constraint lets a handler read Error, Cancelled and RawResult on any result type without
	/// casting.
	/// </summary>
	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public delegate void HideUnityDelegate(bool isUnityShown);

	public enum HttpMethod
	{
		GET,
		POST,
		DELETE
	}

	public delegate void InitDelegate();

	public enum OGActionType
	{
		SEND,
		ASKFOR,
		TURN
	}

	public enum ShareDialogMode
	{
		AUTOMATIC,
		NATIVE,
		WEB,
		FEED
	}
}
#endregion

#region facebook.mobile

namespace Facebook.Unity.Mobile
{
	internal interface IMobileFacebook : IFacebook
	{
		ShareDialogMode ShareDialogMode { get; set; }

		void AppInvite(Uri appLinkUrl, Uri previewImageUrl, FacebookDelegate<IAppInviteResult> callback);

		void FetchDeferredAppLink(FacebookDelegate<IAppLinkResult> callback);
	}

	internal interface IMobileFacebookCallbackHandler : IFacebookCallbackHandler
	{
		void OnAppInviteComplete(string message);

		void OnFetchDeferredAppLinkComplete(string message);
	}
}
#endregion

#region facebook.mobile.android

namespace Facebook.Unity.Mobile.Android {
	using Facebook.Unity;

	using System;
	using System.Collections.Generic;

	internal interface IAndroidJavaClass
	{
		void CallStatic(string methodName, params object[] args);

		T CallStatic<T>(string methodName);
	}
}
#endregion

/// <summary>
/// Integer grid coordinate on x and z, matching Unity's horizontal plane; tiles place their objects
/// at (x, GROUND_POSITION, z).
/// </summary>
public struct VectorInt2
{
	public int x;
	public int z;
}
