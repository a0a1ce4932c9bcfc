/*
 * Supplies the strings the loaders need to locate asset bundles: a platform folder name, a build
 * number and a developer address read from text resources, and the local streaming-assets path of
 * a bundle. It can also check whether a bundle exists locally. For a bundle name, it picks the
 * manifest entry whose variant ranks highest among the active variants.
 */
using System;
using System.IO;
using UnityEngine;

namespace NorneRel.AssetBundle
{
    /// <summary>
    /// AssetBundle関連ユーティリティクラス
    /// </summary>
    public class AssetBundleUtility
    {
        /// <summary>
        /// Cached after the first successful read. A missing resource leaves it null, so the
        /// resource lookup repeats on every call.
        /// </summary>
        private static String BuildNumber = null;
        private static String DeveloperAddress = null;

        /// <summary>
        /// プラットフォーム名を取得する
        /// </summary>
        /// <returns>プラットフォーム名</returns>
        public static String GetPlatformName()
        {
            return GetPlatformForAssetBundles(Application.platform);
        }

        /// <summary>
        /// ビルド番号を取得する
        /// </summary>
        /// <returns>ビルド番号</returns>
        public static String GetBuildNumber()
        {
            if (BuildNumber == null)
            {
                const String fileName = "BuildNumber";
                TextAsset textAsset = Resources.Load(fileName) as TextAsset;
                // Surrounding whitespace, such as a trailing newline in the text file, is trimmed
                // away.
                BuildNumber = (textAsset != null) ? textAsset.text.Trim() : null;
                if (BuildNumber != null)
                {
                    // Debug builds get a "d" suffix, so build "12" becomes "12d", and the server
                    // path built from it differs from the release one.
                    if (Debug.isDebugBuild)
                    {
                        BuildNumber = String.Format("{0}d", BuildNumber);
                    }
                }
            }
            return BuildNumber;
        }

        /// <summary>
        /// デベロッパーアドレスを取得する
        /// </summary>
        /// <returns>デベロッパーアドレス</returns>
        public static String GetDeveloperAddress()
        {
            if (DeveloperAddress == null)
            {
                const String fileName = "DeveloperAddress";
                TextAsset textAsset = Resources.Load(fileName) as TextAsset;
                DeveloperAddress = (textAsset != null) ? textAsset.text.Trim() : null;
            }
            return DeveloperAddress;
        }

        /// <summary>
        /// AssetBundleのローカルパスを取得する
        /// </summary>
        /// <param name="assetBundleName">AssetBundle名</param>
        /// <returns>AssetBundleのローカルパス</returns>
        public static String GetAssetLocalPath(String assetBundleName)
        {
            // For bundle "ui" on iOS this gives <streamingAssetsPath>/AssetBundles/ios/ui. A null
            // platform name leaves that segment empty.
            return String.Format("{0}/{1}/{2}/{3}",
                Application.streamingAssetsPath, "AssetBundles",
                GetPlatformName(), assetBundleName);
        }

        public static bool CheckAssetBundleExist(String assetBundleName)
        {
            String assetBundlePath = GetAssetLocalPath(assetBundleName);
            // On Android the streaming assets sit inside the APK, where File.Exists cannot see
            // them, so the bundle is requested through WWW instead.
            if(Application.platform == RuntimePlatform.Android)
            {
                WWW www = new WWW(assetBundlePath);
                // Spins on the calling thread until the request ends. A request that finishes
                // without an error counts as the bundle existing.
                while(!www.isDone)
                {
                    // DO NOTHING
                }

                return String.IsNullOrEmpty(www.error);
            }
            else
            {
                return File.Exists(assetBundlePath);
            }
        }

        /// <summary>
        /// プラットフォームに応じたプラットフォーム名を取得する
        /// </summary>
        /// <param name="platform">プラットフォームの種類</param>
        /// <returns>プラットフォーム名</returns>
        private static String GetPlatformForAssetBundles(RuntimePlatform platform)
        {
            // Unlisted platforms, the editor among them, yield null.
            switch (platform)
            {
                case RuntimePlatform.Android:       return "google";
                case RuntimePlatform.IPhonePlayer:  return "ios";
                case RuntimePlatform.WebGLPlayer:   return "webgl";
                case RuntimePlatform.WindowsWebPlayer:
                case RuntimePlatform.OSXWebPlayer:  return "webplayer";
                case RuntimePlatform.WindowsPlayer: return "windows";
                case RuntimePlatform.OSXPlayer:     return "osx";
                default:                            return null;
            }
        }

        /// <summary>
        /// AssetBundle名から、第1優先されるバリアント付きのAssetBundle名を取得する
        /// </summary>
        /// <param name="assetBundleManifest">AssetBundleManifestクラスのインスタンス</param>
        /// <param name="activeVariants">優先順位を持ったバリアント一覧</param>
        /// <param name="assetBundleName">AssetBundle名</param>
        /// <returns>第1優先されるバリアント付きのAssetBundle名</returns>
        public static String GetActiveVariantName(AssetBundleManifest assetBundleManifest, String[] activeVariants, String assetBundleName)
        {
            String[] assetBundleNames = assetBundleManifest.GetAllAssetBundlesWithVariant();
            String[] splitItems = assetBundleName.Split('.');

            // A lower index in activeVariants means a higher priority. MaxValue marks that nothing
            // has been found yet, and MaxValue - 1 ranks a variant absent from the list below
            // every listed one.
            Int32 priorityIndex = Int32.MaxValue;
            Int32 resultIndex = -1;
            for (int i = 0; i < assetBundleNames.Length; i++)
            {
                String[] splitNames = assetBundleNames[i].Split('.');
                if (splitNames[0] != splitItems[0])
                {
                    continue;
                }

                // With activeVariants {"hd","sd"} and entries "ui.sd", "ui.hd" and "map.hd",
                // asking for "ui" scores ui.sd as 1 and ui.hd as 0, so "ui.hd" is returned; map.hd
                // fails the base-name check.
                Int32 index = Array.IndexOf(activeVariants, splitNames[1]);
                if(index == -1)
                {
                    index = Int32.MaxValue - 1;
                }

                // The strict comparison keeps the earliest entry on a tie, including among
                // unlisted variants.
                if (index < priorityIndex)
                {
                    priorityIndex = index;
                    resultIndex = i;
                }
            }

            // This is reached only when matching entries exist but none has a listed variant, so
            // resultIndex is valid here.
            if (priorityIndex == Int32.MaxValue - 1)
            {
                Debug.LogWarning("Ambigious asset bundle variant chosen because there was" +
                                 " no matching active variant: " + assetBundleNames[resultIndex]);
            }

            if (resultIndex != -1)
            {
                return assetBundleNames[resultIndex];
            }

            // No entry shares the base name, so the name comes back unchanged.
            return assetBundleName;
        }
    }
}
