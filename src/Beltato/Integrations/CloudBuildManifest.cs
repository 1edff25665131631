/*
 * Lazily loads the build manifest stored in Resources, parses it with JsonUtility into a
 * CloudBuildManifestObject and caches it for later reads.
 */
using System;
using UnityEngine;

namespace Beltato.Integrations {

    public static class CloudBuildManager {

        private static CloudBuildManifestObject _manifest;

        /// <summary>
        /// Throws when the asset is missing or parses to null. Nothing is cached in that case, so
        /// each later read retries the load and throws again.
        /// </summary>
        public static CloudBuildManifestObject Manifest {
            get {
                if (_manifest == null) {
                    var textAsset = (TextAsset)Resources.Load("UnityCloudBuildManifest.json");

                    if (textAsset == null) {
                        throw new ArgumentNullException("This is a CloudBuild generated build but manifest is null.");
                    }
                    _manifest = JsonUtility.FromJson<CloudBuildManifestObject>(textAsset.text);
                    if (_manifest == null) {
                        throw new ArgumentNullException("The cloud build json manifest is not valid.\n" + textAsset.text);
                    }
                }
                return _manifest;
            }
        }
    }

    /// <summary>
    /// JsonUtility fills these public fields by matching JSON key names; keys absent from the text
    /// leave their field null.
    /// </summary>
    public class CloudBuildManifestObject {
        public string scmCommitId;
        public string scmBranch;
        public string buildNumber;
        public string buildStartTime;
        public string projectId;
        public string bundleId;
        public string unityVersion;
        public string xcodeVersion;
        public string cloudBuildTargetName;
    }
}
