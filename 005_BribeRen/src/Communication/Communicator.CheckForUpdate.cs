/*
 * Sends update-related requests to server scripts through the shared PostDataToScript helper and
 * turns each reply into an enum result that is handed to a caller-supplied callback.
 * CheckForUpdate posts the check code and app version, copies the wipe flags and the update flag
 * into Session, and stores the time a mandatory update was first reported. AcknowledgeUpdate posts
 * the user, device and version and reports success unless the reply carries an error. In both
 * methods an "error" entry in the reply overrides any result derived before it.
 */
using System;
using System.Collections.Specialized;
using System.Net;
using Util;
using BribeRen;
using BribeRen.Model;
using BribeRen.Manager;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BribeRen.Communication {
	public static partial class Communicator {

		public enum ExpertUpdateResult {
			Success,
			FileNotFoundError,
			AccessDeniedError,
			PrecessConnectionFallError,
			PrecessConnectionError,
			FileDecompressionError,
			UnknownError
		}

		public enum ClientUpdateCheckResult {
			UpdateAvailable,
			NoUpdateAvailable,

			InternalError,
			NotAuthorized,
			InvalidAppVersion,
			UnknownError,
		}

		public enum UpdateCheckResult {
			DataWipePending,
			UpdateAvailable,
			NoUpdateAvailable,
			NotAuthorized,
			InternalError,
			InvalidAppVersion,
			UnknownError,
		}

		public enum UpdateSuccessfulAcknowledgementResult {
			Successful,

			InternalError,
			NotAuthorized,
			UnknownError,
		}

		public static void CheckForUpdate(string blueCheckcode, Action<UpdateCheckResult> resultCallback) {
			PostDataToScript("check_for_update_v2.php", new NameValueCollection {
				{"action", "check_for_update"},
				{"check_update_code", blueCheckcode},
				{"app_version", VersionConstants.BRIBEREN_VERSION},
			}, (result, originalResponse, statusCode, exception) => {
				// A missing "success" key counts as false, so a reply with neither success nor an
				// error leaves the result at UnknownError.
				bool success = result.GetOrDefault<string, dynamic>("success", false);
				var updateCheckResult = UpdateCheckResult.UnknownError;

				if (exception != null) {
					// Only a WebException turns the result into InternalError; any other exception
					// leaves UnknownError.
					exception.As<WebException>(ex => updateCheckResult = UpdateCheckResult.InternalError);

				} else if (success) {
					// The wipe flags are refreshed only when user data exists; otherwise the
					// Session values from an earlier check are still tested below.
					if (Session.HasUserData()) {
						Session.wipeMediathek     = result.GetOrDefault<string, dynamic>("wipe_mediathek", false);
						Session.wipeExpert        = result.GetOrDefault<string, dynamic>("wipe_expert", false);
						Session.wipeBestellfix    = result.GetOrDefault<string, dynamic>("wipe_bestellfix", false);
						Session.wipeBestellfixOrders    = result.GetOrDefault<string, dynamic>("wipe_bestellfix_orders", false);
					}

					// A pending wipe takes priority over update availability, and in that case
					// UpdateAvailable and the mandatory-update time are left unchanged.
					if (Session.wipeMediathek || Session.wipeExpert || Session.wipeBestellfix || Session.wipeBestellfixOrders) {
						updateCheckResult = UpdateCheckResult.DataWipePending;

					} else {
						Session.UpdateAvailable = result.GetOrDefault<string, dynamic>("update_available", false);
						updateCheckResult = Session.UpdateAvailable ? UpdateCheckResult.UpdateAvailable : UpdateCheckResult.NoUpdateAvailable;

						DateTime? existingMandatoryUpdateTime = Database.GetGeneralNullableValue<DateTime>(GeneralValue.Key.MandatoryUpdateAvailableSince);
						// The time is written only when none is stored yet, so it marks the first
						// check that reported a mandatory update and later checks do not move it.
						if (existingMandatoryUpdateTime == null && result.GetOrDefault<string, dynamic>("mandatory_update", false)) {
							Database.SetGeneralValue(GeneralValue.Key.MandatoryUpdateAvailableSince, DateTime.Now);
						}
					}
				}

				// Error strings that match none of the known values map to UnknownError.
				Func<string, UpdateCheckResult> map = s => {
					if (s.Equals("not_authorized")) {
						return UpdateCheckResult.NotAuthorized;
					} else if (s.Equals("internal_error")) {
						return UpdateCheckResult.InternalError;
					} else if (s.Equals("invalid_app_version")) {
						return UpdateCheckResult.InvalidAppVersion;
					} else {
						return UpdateCheckResult.UnknownError;
					}
				};
				// This runs after the branches above, so an error entry replaces even a
				// DataWipePending or UpdateAvailable result.
				result.DoIfGot<string, dynamic>("error", error => updateCheckResult = ParseError(error, UpdateCheckResult.UnknownError, map));

				resultCallback(updateCheckResult);
			});
		}

		public static void AcknowledgeUpdate(Action<UpdateSuccessfulAcknowledgementResult> resultCallback) {
			PostDataToScript("acknowledge_update.php", new NameValueCollection {
				{"action", "acknowledge"},
				{"os_type", "win"},
				{"user_id", Session.UserID},
				{"device_id", Session.DeviceID},
				{"app_version", VersionConstants.BRIBEREN_VERSION},
			}, (result, originalResponse, statusCode, exception) => {
				var acknowledgementResult = UpdateSuccessfulAcknowledgementResult.UnknownError;

				if (exception != null) {
					// Unlike CheckForUpdate, the second action sets UnknownError explicitly for
					// exceptions that are not a WebException.
					exception.As<WebException>(ex => acknowledgementResult = UpdateSuccessfulAcknowledgementResult.InternalError, () => acknowledgementResult = UpdateSuccessfulAcknowledgementResult.UnknownError);

				} else {
					Func<string, UpdateSuccessfulAcknowledgementResult> map = s => {
						if (s.Equals("not_authorized")) {
							return UpdateSuccessfulAcknowledgementResult.NotAuthorized;
						} else if (s.Equals("internal_error")) {
							return UpdateSuccessfulAcknowledgementResult.InternalError;
						} else {
							return UpdateSuccessfulAcknowledgementResult.UnknownError;
						}
					};

					// Success is inferred only from the absence of an "error" key; no other part
					// of the reply is checked.
					result.DoIfGot<string, dynamic>("error", error => 
						acknowledgementResult = ParseError(error, UpdateSuccessfulAcknowledgementResult.UnknownError, map),
						() => acknowledgementResult = UpdateSuccessfulAcknowledgementResult.Successful
					);
				}

				resultCallback(acknowledgementResult);
			});
		}
	}
}
