/*
 * Links loading tasks into a tree in which each node reports an averaged progress and a merged
 * result for itself and its children. A node's own loader calls the two Trigger methods. Each call
 * updates the node, raises its events and pushes the new totals up to every parent through the
 * private UpdateChild methods, which repeat this one level higher. A node completes only after its
 * own completion and one completion from each child have arrived. Children must be linked before
 * they complete, since a completion sent earlier reaches no parent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NorneRel.AssetBundle
{
    /// <summary>
    /// オブジェクトのチェーンにロード進捗と完了を渡すためのクラス
    /// </summary>
    public class ChainedProgress
    {
        /// <summary>
        /// チェーン先ステータスクラス
        /// </summary>
        private class ChildStatus : ILoadResult
        {
            /// <summary>
            /// The per-child record held by a parent, also reused as the node's own and merged
            /// result object.
            /// </summary>
            public bool IsSuccess { get; set; }
            public String ErrorMessage { get; set; }

            public float Progress { get; set; }
        }

        #region variable

        /// <summary>
        /// Nodes that registered this one as a child; every progress and completion update is
        /// forwarded to each of them.
        /// </summary>
        private List<ChainedProgress> parentProgress;
        /// <summary>
        /// The last known total progress and result of each child, keyed by the child node.
        /// </summary>
        private Dictionary<ChainedProgress, ChainedProgress.ChildStatus> childProgress;

        /// <summary>
        /// Counts the node's own completion plus each child's; completion fires once the count
        /// exceeds the child count.
        /// </summary>
        private Int32 completeProgressCount;
        private float currentProgress;
        private ILoadResult result;

        #endregion // variable

        #region Delegate

        /// <summary>
        /// Both events carry totals that include the children, not the raw value passed to a
        /// trigger.
        /// </summary>
        public event LoadAssetBundleProgressDelegate loadAssetBundleProgressEvent;
        public event LoadAssetBundleCompleteDelegate loadAssetBundleCompleteEvent;
        #endregion // Delegate


        #region initialize method

        public ChainedProgress()
        {
            this.parentProgress = new List<ChainedProgress>();
            this.childProgress = new Dictionary<ChainedProgress, ChainedProgress.ChildStatus>();

            // Stays unsuccessful until the node's own completion supplies a real result.
            this.result = new ChainedProgress.ChildStatus(){IsSuccess = false, ErrorMessage = String.Empty};
            this.currentProgress = 0.0f;
            this.completeProgressCount = 0;
        }

        #endregion // initialize method


        #region public method

        /// <summary>
        /// チェーン先を設定する
        /// </summary>
        /// <param name="childChainProgress">チェーン先ChainedProgressクラスのインスタンス</param>
        public void AddChild(ChainedProgress childChainProgress)
        {
            if (childChainProgress != null && !this.childProgress.ContainsKey(childChainProgress))
            {
                // The child's current total is copied in, so a partly loaded child counts at once.
                // Its success stays false until it completes.
                this.childProgress.Add(childChainProgress,
                                       new ChainedProgress.ChildStatus(){IsSuccess = false, 
                                                                         ErrorMessage = String.Empty,
                                                                         Progress = childChainProgress.GetTotalProgress()});
                // The back link lets the child push later updates to this node. A child already in
                // the dictionary is skipped above, so linking twice adds no second count.
                childChainProgress.parentProgress.Add(this);
            }
        }

        /// <summary>
        /// チェーン先から設定する
        /// </summary>
        /// <param name="childChainProgress">チェーン先ChainedProgressクラスのインスタンス</param>
        public void AddParent(ChainedProgress childChainProgress)
        {
            if (childChainProgress != null)
            {
                // The argument becomes this node's parent. The link is made by the parent's
                // AddChild, so both directions are set in one place.
                childChainProgress.AddChild(this);
            }
        }

        /// <summary>
        /// AssetBundle進捗イベントが発生した際に呼び出すメソッド
        /// </summary>
        /// <param name="progress">進捗結果</param>
        public void TriggerLoadAssetBundleProgressEvent(float progress)
        {
            // Stored before the parents are updated, because UpdateParentProgress reads the total
            // that includes this value.
            this.currentProgress = progress;
            this.UpdateParentProgress();
            if (loadAssetBundleProgressEvent != null)
            {
                loadAssetBundleProgressEvent(this.GetTotalProgress());
            }
        }

        /// <summary>
        /// AssetBundle完了イベントが発生した際に呼び出すメソッド
        /// </summary>
        /// <param name="result">ロード結果</param>
        public void TriggerLoadAssetBundleCompleteEvent(ILoadResult result)
        {
            this.result = result;
            // Each call counts once. A node with two children needs three counted completions, one
            // of them its own.
            this.completeProgressCount++;
            // A failure of the node itself still waits for its children before completion fires.
            if (this.completeProgressCount > this.childProgress.Count)
            {
                if (loadAssetBundleCompleteEvent != null)
                {
                    loadAssetBundleCompleteEvent(this.GetTotalSuccess());
                }
                this.UpdateParentSuccess();
            }
        }

        #endregion // public method


        #region private method

        /// <summary>
        /// 子オブジェクトの合計の進捗状況を取得する
        /// </summary>
        /// <returns>子オブジェクトの進捗状況の平均</returns>
        private float GetTotalProgress()
        {
            // Own progress 0.9 with children at 0.3 and 0.6 gives (0.3 + 0.6 + 0.9) / 3 = 0.6. The
            // +1 in the divisor counts the node itself and keeps a childless node from dividing by
            // zero.
            float totalProgress = 0.0f;
            foreach (KeyValuePair<ChainedProgress, ChainedProgress.ChildStatus> pair in this.childProgress)
            {
                totalProgress += pair.Value.Progress;
            }
            totalProgress += this.currentProgress;
            totalProgress /= this.childProgress.Count + 1;

            return totalProgress;
        }

        /// <summary>
        /// 子オブジェクトの合計の成功判定状況を取得する
        /// </summary>
        /// <returns>子オブジェクトがすべて成功した場合のみTrue</returns>
        private ILoadResult GetTotalSuccess()
        {
            ChainedProgress.ChildStatus totalResult = new ChainedProgress.ChildStatus() {
                                                                                            IsSuccess = this.result.IsSuccess,
                                                                                            ErrorMessage = this.result.ErrorMessage
                                                                                        };
            // Starts from the node's own result, ANDs each child's success and joins non-empty
            // messages with commas, own message first. So "a" plus a child's "b" gives "a,b".
            foreach (KeyValuePair<ChainedProgress, ChainedProgress.ChildStatus> pair in this.childProgress)
            {
                totalResult.IsSuccess = totalResult.IsSuccess && pair.Value.IsSuccess;
                if (!String.IsNullOrEmpty(pair.Value.ErrorMessage))
                {
                    if (String.IsNullOrEmpty(totalResult.ErrorMessage))
                    {
                        totalResult.ErrorMessage = pair.Value.ErrorMessage;
                    }
                    else
                    {
                        totalResult.ErrorMessage = String.Format("{0},{1}", totalResult.ErrorMessage, pair.Value.ErrorMessage);
                    }
                }
            }

            return totalResult;
        }

        /// <summary>
        /// チェーン先の進捗状況を更新
        /// </summary>
        private void UpdateParentProgress()
        {
            float totalProgress = this.GetTotalProgress();
            for (int i = 0; i < this.parentProgress.Count; i++)
            {
                // Each parent recomputes its own total and forwards it further, so one trigger
                // updates every ancestor.
                this.parentProgress[i].UpdateChildProgress(this, totalProgress);
            }
        }

        /// <summary>
        /// チェーン先の成功状況を設定
        /// </summary>
        private void UpdateParentSuccess()
        {
            ILoadResult totalResult = this.GetTotalSuccess();
            for (int i = 0; i < this.parentProgress.Count; i++)
            {
                // Parents receive the merged result of this whole subtree, not just this node's
                // own result.
                this.parentProgress[i].UpdateChildComplete(this, totalResult);
            }
        }

        /// <summary>
        /// チェーン先からの進捗状況を更新
        /// </summary>
        /// <param name="fromProgress">更新対象</param>
        /// <param name="progress">進捗結果</param>
        private void UpdateChildProgress(ChainedProgress fromProgress, float progress)
        {
            // Updates from a node that is not a registered child are ignored.
            if (childProgress.ContainsKey(fromProgress))
            {
                this.childProgress[fromProgress].Progress = progress;
                this.UpdateParentProgress();
                if (loadAssetBundleProgressEvent != null)
                {
                    loadAssetBundleProgressEvent(this.GetTotalProgress());
                }
            }
        }

        /// <summary>
        /// チェーン先からのロード結果を更新
        /// </summary>
        /// <param name="fromProgress">更新対象</param>
        /// <param name="loadResult">ロード結果</param>
        private void UpdateChildComplete(ChainedProgress fromProgress, ILoadResult loadResult)
        {
            if (childProgress.ContainsKey(fromProgress))
            {
                // A failed child does not trigger an early completion here; completion waits for
                // the node itself and all children.
                this.completeProgressCount++;
                // The child's message and success replace its stored status before the completion
                // check merges them.
                this.childProgress[fromProgress].ErrorMessage = loadResult.ErrorMessage;
                this.childProgress[fromProgress].IsSuccess = loadResult.IsSuccess;

                if (this.completeProgressCount > this.childProgress.Count)
                {
                    if (loadAssetBundleCompleteEvent != null)
                    {
                        loadAssetBundleCompleteEvent(this.GetTotalSuccess());
                    }
                    this.UpdateParentSuccess();
                }
            }
        }
        #endregion // private method
    }
}
