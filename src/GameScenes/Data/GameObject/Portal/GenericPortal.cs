/*
 * Board portals that play a short ray animation and, for entry portals, report cube warps as
 * messages. Entry and exit animations arm a 0.3 s countdown through PlayAnimation. Update counts
 * it down and cross-fades back to "default" when it expires. PortalIn.ExecutePortal queues a
 * WarpOut MessageData describing the cube for the game scene. The destroy overrides do nothing, so
 * portals ignore destruction requests.
 */
using UnityEngine;
using System.Collections.Generic;
using GameScenes.Data.GameObject.State;
using GameScenes.Data.GameObject.Cubes;

namespace GameScenes.Data.GameObject.Portal
{
    public abstract class GenericPortal : AbstractGameObject
    {
        /// <summary>
        /// Seconds left before returning to "default". Zero or less means no animation is running.
        /// </summary>
        protected float animDuration;

        public enum PortalEventType
        {
            WarpOut = 0,
            WarpIn
        };

        public GenericPortal()
        {
            OutputMessageList = new List<MessageData>();
        }

        public GenericPortal(string portalName, int pairId)
        {
            PortalName = portalName;
            PortalPairId = pairId;
        }

        public string PortalName { get; protected set; }

        public int PortalPairId { get; protected set; }

        public override void Update()
        {
            // For a 0.3 s countdown at 60 fps, the cross-fade fires on about the 18th frame. Any
            // negative remainder is cleared to zero on the next call.
            if (animDuration > 0f)
            {
                animDuration -= Time.deltaTime;
                if (animDuration <= 0f)
                {
                    Animator animator = this.animator;
                    animator.CrossFade("default", 0.1f, 0);
                }
            }
            else
            {
                animDuration = 0f;
            }
        }

        public override void Destroy()
        {
        }

        public override void InDirectDestroy()
        {
        }

        public override void DestroyNoScore()
        {
        }
        
        protected void PlayAnimation ()
        {
            animDuration = 0.3f;
        }
    }

    public class PortalIn : GenericPortal
    {
        public PortalIn(string portalName, int pairId)
        {
            PortalName = portalName;
            PortalPairId = pairId;
        }

        /// <summary>
        /// The payload holds portal name, pair id, cube position, cube type and cube status, in
        /// that order. A sixth entry, the bomb count, is added only for time-bomb cubes.
        /// </summary>
        public void ExecutePortal(Vector2 position, GenericCube cube)
        {
            var dataMgs = new MessageData();
            dataMgs.From = (int)PortalMessageType;
            dataMgs.To = (int)GameSceneMessageType;
            dataMgs.EventType = (int)PortalEventType.WarpOut;

            var list = new List<object>();
            list.Add(PortalName);
            list.Add(PortalPairId);
            list.Add(position);      // cube position
            list.Add(cube.Type);
            list.Add(cube.Status);

            if (CubeManager.IsTimeBomb(cube.Type))
            {
                list.Add(cube.BombValue);
            }

            dataMgs.Data = list;

            OutputMessageList.Add(dataMgs);
        }

        /// <summary>
        /// The countdown is armed before the cross-fade so Update returns the portal to "default"
        /// after 0.3 s.
        /// </summary>
        public void PlayEntryAnimation()
        {
            PlayAnimation();
            Animator animator = this.animator;
            animator.CrossFade("portal_ray_entry", 0.1f, 0);
        }
    }

    public class PortalOut : GenericPortal
    {
        public PortalOut(string portalName, int pairId)
        {
            PortalName = portalName;
            PortalPairId = pairId;
        }

        public void PlayExitAnimation()
        {
            PlayAnimation();
            Animator animator = this.animator;
            animator.CrossFade("portal_ray_exit", 0.1f, 0);
        }
    }
}
