using System;
using System.Net;
using UnityEngine;
using SimpleJSON;

internal class XNetClient {
    string m_HostURL;
    WebClient m_WebClient;

    struct CMsg {
        public string cmd;
        public JSONNode param;
        public Action<string, JSONNode> onFileDone;
        public Action<JSONNode> onSuccess;
        public Action onError;
    }

    XNetClient () {
    }
	
	public XNetClient (string address) {
        m_HostURL = "http://" + address;
        m_WebClient = new WebClient();
    }

    public void DownloadFile(string webFileName, string targetFile) {
        try {
            string webFileAddress = m_HostURL + "/" + webFileName;
            m_WebClient.DownloadFile(webFileAddress, targetFile);
        } catch (Exception ex) {
            Debug.LogError($"XNetClient.DownloadFile> Ex: {ex}");
            throw;
        }
    }

    public void Request(string cmd, Action<string> success, Action failure = null) {
        Request(cmd, null, success, failure);
    }

    public void Request(string cmd, JSONNode paramObject, Action<string> success, Action failure = null) {
        string param = paramObject == null ? "{}" : paramObject.ToString();
        string cmdSpec = $"{m_HostURL}/?{cmd}={param}";
        try	{
            string result = m_WebClient.DownloadString(cmdSpec);
            // Any response containing the text "error_code" is treated as a failure.
            if (result.Contains("error_code"))  {
                Debug.LogError($"XNetClient.GET> {cmdSpec}. {result}");
                failure?.Invoke();
            } else if (success != null) {
                success(result);
            }
        } catch (Exception ex) {
            Debug.LogError($"XNetClient.GET> {cmdSpec}. exception: {ex}");
            failure?.Invoke();
        }
    }

    public void GetString(string fname, Action<string> success, Action failure = null) {
        string webFileAddress = m_HostURL + "/" + fname;
        try {
            string result = m_WebClient.DownloadString(webFileAddress);
            // Exceptions thrown by the success callback are caught here too, so they are logged
            // and lead to failure.
            if (success != null) {
                success(result);
            }
        } catch (Exception ex) {
            Debug.LogError($"XNetClient.GET> {webFileAddress}. Ex: {ex}");
            failure?.Invoke();
        }
    }
}
