/*
 * Reads an optional build manifest from Resources once, caches the parsed JenkinsManifestObject,
 * and offers a factory for building one by hand.
 */
using System;
using UnityEngine;

namespace Beltato.Integrations {
    public static class JenkinsManager {

        private static bool _isInitialized = false;
        private static JenkinsManifestObject _manifest;

        public static JenkinsManifestObject Manifest {
            get {
                // _isInitialized makes the load run only once. A missing asset logs once and
                // Manifest stays null. After an invalid-JSON throw, later reads return null
                // without retrying.
                if (_manifest == null && _isInitialized == false) {
                    _isInitialized = true;
                    TextAsset textAsset = Resources.Load<TextAsset>("UnityJenkinsManifest");

                    if (textAsset != null) {
                        _manifest = JsonUtility.FromJson<JenkinsManifestObject>(textAsset.text);
                        if (_manifest == null) {
                            throw new ArgumentNullException("The jenkins build json manifest is not valid.\n" + textAsset.text);
                        }
                    }
                    else {
                        Debug.Log("This is not a build started from jenkins");
                    }
                }
                return _manifest;
            }
        }

        /// <summary>
        /// Builds a fresh object from the two values; the cached Manifest is left unchanged.
        /// </summary>
        public static JenkinsManifestObject CreateJenkinsManifest(string p_scmCommitId, string p_buildNumber) {
            return new JenkinsManifestObject {
                scmCommitId = p_scmCommitId,
                buildNumber = p_buildNumber
            };
        }
    }

    public class JenkinsManifestObject {
        public string scmCommitId;
        public string buildNumber;
    }
}
