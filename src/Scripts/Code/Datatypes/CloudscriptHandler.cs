/*
 * Runs PlayFab cloud script functions for the game, using each CloudHandle's name as the function
 * name and sending each reply either to a success callback or to an error path.
 * ExecuteCustomCloudscript builds the request, ExecuteServerCall counts and sends it, and
 * ThereWasApiError routes the reply to HandleCloudscriptResult or HandleCloudscriptError. The sent
 * and received counters are shared by all calls, so any reply beyond the number of sends is
 * dropped. Some server errors are retried through a coroutine with a delay that starts at 2
 * seconds, doubles, and is shared across calls. DownloadPlayerProfile skips the counters and the
 * retries.
 */
using UnityEngine;
using PlayFab;
using PlayFab.ClientModels;
using System;
using PlayFab.EventsModels;
using PlayFab.Json;
using System.Collections.Generic;
using System.Collections;
using DarkTonic.MasterAudio;

public class CloudscriptHandler : MonoBehaviour
{
    /// <summary>
    /// Every send increments this and every counted reply increments callsReceivedCounter, so the
    /// gap between them is the number of replies still expected.
    /// </summary>
    int callsSentCounter = 0;
    int callsReceivedCounter = 0;
    /// <summary>
    /// Retry delay in seconds, shared by all handles; doubled per retried error and reset to 2 on a
    /// handled result or a non-retried error.
    /// </summary>
    float timeToWait = 2;

    /// <summary>
    /// Gets the custom error, the caller's after-error action and any script stack trace, unless
    /// the handle's errors are routed to the caller instead.
    /// </summary>
    public Action<CustomError, Action, string> CustomErrorCallback { get; set; }
    public Action<PlayFabError, Action> PlayfabErrorCallback { get; set; }

    public Action<float, CloudHandle, object> RepeatActionCallback { get; set; }

    /// <summary>
    /// Calls OnGetOtherPlayerData and reports true with the "Data" entry of the function result, or
    /// false with null when there is no function result or PlayFab reports an error.
    /// </summary>
    public void DownloadPlayerProfile(string playfabIdOther, Action<bool, PublicPlayerProfileData> callback)
    {
        CustomExecuteCloudScriptRequest request = new CustomExecuteCloudScriptRequest("OnGetOtherPlayerData");
        request.SetParams(new { otherPlayFabId = playfabIdOther });

        PlayFabClientAPI.ExecuteCloudScript(request, (result) =>
        {
            CustomDebug.Log("Successful OnGetOtherPlayerData");
            SupportMethods.DisplayCloudScriptLogs(result);

            // A script error is only logged here; the FunctionResult check below still decides
            // what the callback receives.
            if (result != null && result.Error != null)
            {
                CustomDebug.LogError("ExecuteCloudScript error " + result.Error.Message + "\n" + result.Error.StackTrace);
            }

            if (result.FunctionResult != null)
            {
                PlayFab.Json.JsonObject jsonResult = (PlayFab.Json.JsonObject)result.FunctionResult;

                object messageValue;
                jsonResult.TryGetValue("Data", out messageValue);

                // Serializing the loose JSON value and deserializing it again turns the generic
                // object into the typed profile class.
                PublicPlayerProfileData profileData = PlayFab.Json.JsonWrapper.DeserializeObject<PublicPlayerProfileData>(PlayFab.Json.JsonWrapper.SerializeObject(messageValue));
                if (callback != null)
                {
                    callback(true, profileData);
                }
            }
            else
            {
                CustomDebug.LogError("OnGetOtherPlayerData finished successfully but with null result");
                if (callback != null)
                {
                    callback(false, null);
                }
            }

        }, (error) =>
        {
            CustomDebug.LogError("DownloadUserReadData error " + error.ErrorMessage);

            if (callback != null)
            {
                callback(false, null);
            }
        });
    }

    void AddCallCount()
    {
        callsSentCounter++;
    }

    /// <summary>
    /// Counts a reply only while fewer replies than sends have arrived; after 3 sends and 3 counted
    /// replies, a fourth reply returns false and is dropped.
    /// </summary>
    bool IsCorrectCount()
    {
        if (callsReceivedCounter >= callsSentCounter)
        {
            CustomDebug.LogError("Received cloudscript response without a corresponding call. It was probably a duplicated response, so ignore");
            return false;
        }

        callsReceivedCounter++;
        return true;
    }

    /// <summary>
    /// Reads the "Result" entry by serializing it and parsing the text, so JSON true gives true,
    /// while a missing, null or non-boolean entry gives false.
    /// </summary>
    public bool ProcessResultData(ExecuteCloudScriptResult resultData)
    {
        bool successfulAction = false;
        if (resultData != null && resultData.FunctionResult != null)
        {
            JsonObject jsonResult = (JsonObject)resultData.FunctionResult;
            if (jsonResult != null)
            {
                object result;
                jsonResult.TryGetValue("Result", out result);

                bool.TryParse(PlayFab.Json.JsonWrapper.SerializeObject(result), out successfulAction);
            }
        }

        return successfulAction;
    }

    /// <summary>
    /// The public entry point, also re-entered by the retry coroutine, so each retry counts as a
    /// new send.
    /// </summary>
    public void ExecuteCustomCloudscript(CloudHandle handle, object callParams, Action<ExecuteCloudScriptResult> callback = null, Action actionAfterError = null)
    {
        if (handle != CloudHandle.onRefreshUserData)
        {
            CustomDebug.Log("Calling cloudscript " + handle.ToString());
        }
        CustomExecuteCloudScriptRequest request = new CustomExecuteCloudScriptRequest(handle.ToString());
        if (callParams != null)
        {
            request.SetParams(callParams);
        }
        // Only onRefreshUserData is kept out of PlayStream events, and its calls are not logged
        // above.
        request.GeneratePlayStreamEvent = ShouldShowInPlaystream(handle);

        ExecuteServerCall(request, handle, callParams, callback, actionAfterError);
    }

    private void ExecuteServerCall(CustomExecuteCloudScriptRequest scriptRequest, CloudHandle handle, object callParams, Action<ExecuteCloudScriptResult> callback, Action actionAfterError)
    {
        // Counting before the send pairs with the IsCorrectCount check that both reply handlers
        // make.
        AddCallCount();

        PlayFabClientAPI.ExecuteCloudScript(scriptRequest, (result) =>
        {
            // A request that PlayFab completes can still carry a script failure, which is sent to
            // the error path here.
            if (ThereWasApiError(result))
            {
                HandleCloudscriptError(ExtractPlayfabError(result), handle, callParams, callback, actionAfterError);
            }
            else
            {
                HandleCloudscriptResult(result, handle, callParams, callback, actionAfterError);
            }
            
        }, (playfabError) =>
        {
            CustomDebug.LogError("Cloudscript playfab error on handle " + handle + ": " + playfabError.Error + "; " + playfabError.ErrorMessage + "\n" + playfabError.ErrorDetails);
            HandleCloudscriptError(playfabError, handle, callParams, callback, actionAfterError);

        });
    }

    /// <summary>
    /// Without logs, only result.Error decides. With logs, only an Error-level entry counts, so a
    /// result with logs, no error entry and result.Error set returns false and is reported by
    /// HandleCloudscriptResult as CloudscriptCallError.
    /// </summary>
    bool ThereWasApiError(ExecuteCloudScriptResult result)
    {
        if (result.Logs == null)
        {
            return result.Error != null;
        }

        for (int counter = 0; counter < result.Logs.Count; counter++)
        {
            if (result.Logs[counter].Level == "Error")
            {
                CloudscriptErrorData errorData = JsonWrapper.DeserializeObject<CloudscriptErrorData>(JsonWrapper.SerializeObject(result.Logs[counter].Data));
                if (errorData.apiError != null)
                {
                    CustomDebug.LogError("Code: " + errorData.apiError.code + ", errorCode" + errorData.apiError.errorCode);
                }
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Only reached after ThereWasApiError returned true. The first Error-level log supplies the
    /// code and message when it has apiError; otherwise result.Error or a blank error is used.
    /// </summary>
    PlayFabError ExtractPlayfabError(ExecuteCloudScriptResult result)
    {
        if (result.Logs == null && result.Error != null)
        {
            return PlayfabErrorFromErrorInfo(result);
        }

        for (int counter = 0; counter < result.Logs.Count; counter++)
        {
            if (result.Logs[counter].Level == "Error")
            {
                CloudscriptErrorData errorData = JsonWrapper.DeserializeObject<CloudscriptErrorData>(JsonWrapper.SerializeObject(result.Logs[counter].Data));
                if (errorData.apiError != null)
                {
                    return PlayfabErrorFromLog(errorData);
                }
                else
                {
                    return result.Error != null ? PlayfabErrorFromErrorInfo(result) : new PlayFabError();
                }
            }
        }

        return new PlayFabError();
    }

    PlayFab.PlayFabError PlayfabErrorFromLog(CloudscriptErrorData errorData)
    {
        return new PlayFab.PlayFabError
        {
            Error = errorData.apiError.errorCode,
            ErrorMessage = errorData.apiError.errorMessage
        };
    }

    PlayFab.PlayFabError PlayfabErrorFromErrorInfo(ExecuteCloudScriptResult result)
    {
        // Names a defined PlayFabErrorCode member map to that code and any other name to Unknown;
        // the message field receives the stack trace.
        return new PlayFab.PlayFabError
        {
            Error = Enum.IsDefined(typeof(PlayFabErrorCode), result.Error.Error) ? (PlayFabErrorCode)Enum.Parse(typeof(PlayFabErrorCode), result.Error.Error) : PlayFabErrorCode.Unknown,
            ErrorMessage = result.Error.StackTrace,
        };
    }

    /// <summary>
    /// An "Error" entry in the function result replaces the CloudscriptCallError set from
    /// result.Error, while the stack trace is kept. The success callback runs only when no error
    /// was found.
    /// </summary>
    void HandleCloudscriptResult(ExecuteCloudScriptResult result, CloudHandle handle, object callParams, Action<ExecuteCloudScriptResult> callback, Action actionAfterError)
    {
        SupportMethods.DisplayCloudScriptLogs(result);
        // The delay is reset before the duplicate check, so even a dropped reply resets it.
        timeToWait = 2;
        if (!IsCorrectCount())
        {
            return;
        }

        CustomError functionResultError = CustomError.Undefined;
        string stacktrace = string.Empty;

        if (result != null && result.Error != null)
        {
            CustomDebug.LogError("Cloudscript custom error on handle " + handle + ": " + result.Error.Message + " stacktrace: " + result.Error.StackTrace);
            functionResultError = CustomError.CloudscriptCallError;
            stacktrace = result.Error.StackTrace;
        }

        if (result != null && result.FunctionResult != null)
        {
            JsonObject jsonResult = (JsonObject)result.FunctionResult;
            if(jsonResult != null)
            {
                object errorResult;
                jsonResult.TryGetValue("Error", out errorResult);

                if (errorResult != null)
                {
                    functionResultError = PlayFab.Json.JsonWrapper.DeserializeObject<CustomError>(PlayFab.Json.JsonWrapper.SerializeObject(errorResult));
                }
            }   
        }

        if (functionResultError != CustomError.Undefined)
        {
            // Listed handles send the error only to the caller's after-error action; if that
            // action is null, nothing reports it.
            if (ReplaceStandardActionError(handle))
            {
                if (actionAfterError != null)
                {
                    actionAfterError();
                }
            }
            else if (CustomErrorCallback != null)
            {
                CustomErrorCallback(functionResultError, actionAfterError, stacktrace);
            }
        }
        else if (callback != null)
        {
            callback(result);
        }

        return;
    }

    void HandleCloudscriptError(PlayFabError playfabError, CloudHandle handle, object callParams, Action<ExecuteCloudScriptResult> callback, Action actionAfterError)
    {
        // Unity's overloaded equality makes this true once the component is destroyed, so late
        // replies are ignored.
        if (this == null)
        {
            return;
        }

        if (!IsCorrectCount())
        {
            return;
        }

        if (playfabError == null)
        {
            return;
        }

        // These two codes end silently: no callback runs and the retry delay is not reset.
        if (playfabError.Error == PlayFabErrorCode.ConcurrentEditError)
        {
            CustomDebug.Log("Ignoring ConcurrentEditError");
            return;
        }

        if (playfabError.Error == PlayFabErrorCode.ContainerNotOwned)
        {
            return;
        }

        // Starting at 2, retries are scheduled after 2, 4, 8 and 16 seconds; the delay then
        // becomes 32, fails the under-20 check, and the error falls through to normal handling.
        if (playfabError.Error == PlayFabErrorCode.DatabaseThroughputExceeded 
            || playfabError.Error == PlayFabErrorCode.ServiceUnavailable 
            || playfabError.Error == PlayFabErrorCode.UnableToConnectToDatabase 
            || playfabError.Error == PlayFabErrorCode.CloudScriptExecutionTimeLimitExceeded)
        {
            if (timeToWait < 20)
            {
                StartCoroutine(ExecuteCustomCloudscriptWithWait(timeToWait, handle, callParams, callback, actionAfterError));
                timeToWait *= 2;
                return;
            }
        }

        // Resetting here means the next retryable error on any handle starts again from 2 seconds.
        timeToWait = 2; //Reset wait time

        if (ReplaceStandardActionError(handle))
        {
            if (actionAfterError != null)
            {
                actionAfterError();
            }
        }
        else if (PlayfabErrorCallback != null)
        {
            PlayfabErrorCallback(playfabError, actionAfterError);
        }
    }

    /// <summary>
    /// Waits, then sends the same handle, parameters and callbacks through
    /// ExecuteCustomCloudscript.
    /// </summary>
    IEnumerator ExecuteCustomCloudscriptWithWait(float timeWait, CloudHandle handle, object callParams, Action<ExecuteCloudScriptResult> callback, Action actionAfterError = null)
    {
        CustomDebug.LogWarning("ExecuteCustomCloudscriptWithWait timeWait: " + timeWait + ", handle " + handle);
        yield return new WaitForSeconds(timeWait);
        ExecuteCustomCloudscript(handle, callParams, callback, actionAfterError);
    }

    bool ShouldShowInPlaystream(CloudHandle handle)
    {
        switch (handle)
        {
            case CloudHandle.onRefreshUserData:
                return false;

            default:
                return true;
        }
    }

    /// <summary>
    /// Returning true makes both custom and PlayFab errors for these handles skip the shared
    /// callbacks and go only to actionAfterError.
    /// </summary>
    bool ReplaceStandardActionError(CloudHandle handle)
    {
        // These calls are initiated by the user, so don't create an error window if the call fails.
        // A different action should be taken when we know or suspect something is off.

        switch (handle)
        {
            case CloudHandle.onRefreshUserData: return true;
            case CloudHandle.redeemCoupon: return true;
            case CloudHandle.onRecordFactionPoints: return true;
            case CloudHandle.saveMatchRecording: return true;
            case CloudHandle.onChatMessageSend: return true;
            case CloudHandle.sellCard: return true;
            case CloudHandle.changeCosmetics: return true;

            default:
                return false;
        }
    }

}
