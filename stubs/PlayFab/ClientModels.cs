// Stand-in for the PlayFab client SDK's request and result models (namespace PlayFab.ClientModels),
// written from the game's calls: only the fields the game sets or reads.
using System;
using System.Collections.Generic;

namespace PlayFab.ClientModels
{
    public class GetPlayerCombinedInfoRequestParams
    {
        public bool GetTitleData;
    }

    public class GetPlayerCombinedInfoResultPayload
    {
        public Dictionary<string, string> TitleData;
    }

    public class LoginWithAndroidDeviceIDRequest
    {
        public string AndroidDeviceId;
        public bool? CreateAccount;
        public GetPlayerCombinedInfoRequestParams InfoRequestParameters;
    }

    public class LoginResult
    {
        public string PlayFabId;
        public DateTime? LastLoginTime;
        public GetPlayerCombinedInfoResultPayload InfoResultPayload;
    }

    /// <summary>
    /// Only Private is defined in this stub; the PlayFab SDK's enum also has Public.
    /// </summary>
    public enum UserDataPermission
    {
        Private
    }

    public class UpdateUserDataRequest
    {
        public Dictionary<string, string> Data;
        public UserDataPermission? Permission;
    }

    public class UpdateUserDataResult
    {
    }

    public class ExecuteCloudScriptRequest
    {
        public string FunctionName;
        public object FunctionParameter;
        public bool? GeneratePlayStreamEvent;
        public int? SpecificRevision;
    }

    public class ExecuteCloudScriptResult
    {
        public string FunctionName;
        public int Revision;
        public object FunctionResult;
        public List<LogStatement> Logs;
        public double ExecutionTimeSeconds;
        public double ProcessorTimeSeconds;
        public uint MemoryConsumedBytes;
        public int APIRequestsIssued;
        public ScriptExecutionError Error;
    }

    public class ScriptExecutionError
    {
        public string Error;
        public string Message;
        public string StackTrace;
    }

    public class LogStatement
    {
        public string Level;
        public string Message;
        public object Data;
    }

    public class ValidateGooglePlayPurchaseRequest
    {
        public string CurrencyCode;
        public uint? PurchasePrice;
        public string ReceiptJson;
        public string Signature;
    }

    public class ValidateGooglePlayPurchaseResult
    {
    }
}
