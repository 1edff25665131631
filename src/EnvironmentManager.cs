/*
 * Decides which environment target the running build belongs to. It fetches a published version
 * from the backend and compares it, part by part, with the local platform version. The comparison
 * runs inside an asynchronous response callback, so Target stays UNDEFINED until a successful
 * response sets it. Callers get the result through the callback they pass in.
 */
using UnityEngine;
using Beltato.Backend.Connector;
using SimpleJSON;
using System;

public class EnvironmentManager : MonoBehaviour
{
    public EnvironmentTarget Target { get; private set; } = EnvironmentTarget.UNDEFINED;

    public void CheckCurrentApplicationEnviromentTarget(Action<EnvironmentTarget> p_callbackFinish)
    {
        ConnectorManager.BeltatoAPI.Configs.GetBeltatoVersion((p_sender, p_eventArgs) =>
        {
            if (p_eventArgs.Error == Beltato.Backend.Request.RequestErrorType.NONE)
            {
                // The version lives under response.data, and the code below reads the value field
                // of its windows_version entry.
                JSONNode __response = JSON.Parse(p_eventArgs.Response.dataAsString)["response"]["data"];

                string __strBeltatoVersion = "windows_version";

                string[] __plataformVersionSplitted = CurrentPlataformVersion.windowsVersion.Split('.');

                // Both version strings need at least three numeric dot-separated parts. Fewer
                // parts or a non-numeric part make the loop below throw inside the callback.
                string[] __versionSplitted = ((string)__response[__strBeltatoVersion]["value"]).Split('.');

                // If all three parts are equal, the loop never breaks and this SEND_TO_PROD
                // default stands.
                EnvironmentTarget __target = EnvironmentTarget.SEND_TO_PROD;

                // Parts are compared from most to least significant, and the first difference
                // decides. A local 1.4.0 against a remote 1.3.9 stops at the second part with
                // SEND_TO_RC. A local 1.2.9 against 1.3.0 gives SEND_TO_STORE.
                for (int i = 0; i < 3; i++)
                { 
                    int __major = int.Parse(__versionSplitted[i]);
                    int __plataformMajor = int.Parse(__plataformVersionSplitted[i]);

                    if (__plataformMajor > __major)
                    {
                        __target = EnvironmentTarget.SEND_TO_RC;
                        break;
                    }
                    else if (__plataformMajor < __major)
                    {
                        __target = EnvironmentTarget.SEND_TO_STORE;
                        break;
                    }
                }
             
                Target = __target;

                p_callbackFinish?.Invoke(__target); 
            }
            else
            {
                // On a request error, Target keeps its previous value, but the callback still
                // fires with UNDEFINED.
                p_callbackFinish?.Invoke(EnvironmentTarget.UNDEFINED);
            }
        });
    }

    public enum EnvironmentTarget
    {
        SEND_TO_PROD,
        SEND_TO_RC,
        SEND_TO_STORE,
        UNDEFINED
    }
}
