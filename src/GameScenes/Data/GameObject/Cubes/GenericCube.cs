/*
 * Game-board cube with an idle-animation timer, a time-bonus label, a time-bomb countdown and a
 * possessed status. Destroy does not remove anything directly. It queues a DirectDestroyCube
 * MessageData in OutputMessageList and marks the cube destroyed; ResetOutputMessageList clears
 * both. Bomb changes rewrite the "TimeBomb" text and tick the "Anim" animator. Bonus values are
 * accepted only for normal, non-bomb cubes.
 */
using UnityEngine;
using System.Collections.Generic;
using GameScenes.Data.GameObject.State;

namespace GameScenes.Data.GameObject.Cubes
{
    public class GenericCube : AbstractGameObject
    {
        private const float TIME_BEFORE_START_RANDOM_IDLE = 3f;

        private float _currentTimeIdle;
        private float _maxPlayTimeIdle = TIME_BEFORE_START_RANDOM_IDLE;
        private bool _isDestroy;

        private Transform timeBonusObjTransform;
        private TextCtrl timeTextCtrl;

        private int bonusValue;

        public GenericCube()
        {
            OutputMessageList = new List<MessageData>();
            // Gives each cube its own random first delay before a random idle starts.
            _maxPlayTimeIdle = randomPlayTime;
        }

        public enum CubeEventType
        {
            DirectDestroyCube = 0
        };

        public int BombValue { get; private set; }

        public int BonusValue
        {
            get { return bonusValue; }
        }

        public CubeStatus Status { get; private set; }
		
		public Transform BonusPrefab {
			get {
				if (SceneObject != null) {
                    return SceneObject.Find("BonusTime");
				}
				return null;
			}
		}

        public enum CubeStatus
        {
            Normal = 0,
            Possessed
        };

        private float randomPlayTime
        {
            // Yields a delay between 3.5 and 6 seconds.
            get { return TIME_BEFORE_START_RANDOM_IDLE + Random.Range(0.5f, 3f); }
        }

        public void ResetOutputMessageList()
        {
            OutputMessageList = new List<MessageData>();
            _isDestroy = false;
        }

        public void SetBonusValue(int newValue)
		{
			// Non-normal cubes and time bombs keep their current bonus; the call is ignored.
			if (!IsNormalCube() || CubeManager.IsTimeBomb(Type))
            {
                return;
            }

			bonusValue = newValue;
            setupNumberToprefab(newValue);
		}
		
        public void SetInitialBombValue()
        {
            BombValue = CubeManager.inst.TimeBombCountDown;
            UpdateTimeBombText();
        }

        /// <summary>
        /// Passing false lowers the count without touching the label or firing "bombTick"; a later
        /// UpdateTimeBombText or SetBombValue shows it.
        /// </summary>
        public void DecrementBombValue(bool updateText = true)
        {
            BombValue--;
            
            if (updateText)
            {
                UpdateTimeBombText();
            }
        }

        public void AddBombValue(int toAdd)
        {
            BombValue += toAdd;
            UpdateTimeBombText();
        }

        /// <summary>
        /// Assumes SceneObject has "Anim/TimeBomb" with a TextCtrl. It shows that child, writes the
        /// count, copies it to the animator's "Counter" parameter and fires "bombTick".
        /// </summary>
        public void UpdateTimeBombText()
        {
            var anim = SceneObject.Find("Anim");
            var tb = anim.Find("TimeBomb");
            tb.gameObject.SetActive(true);
			
		    TextCtrl textCtrl = tb.GetComponent<TextCtrl>();
            textCtrl.Text = BombValue.ToString();

            {
                Animator animator = anim.GetComponent<Animator>();
                animator.SetInteger("Counter", BombValue );
                animator.SetTrigger("bombTick");
            }
        }

        public void SetBombValue(int toSet)
        {
            BombValue = toSet;
            UpdateTimeBombText();
        }

        public void SetStatus(CubeStatus toSet)
        {
            Status = toSet;
        }

        /// <summary>
        /// While the cube is not ReadyToCombine, idle time accumulates. After about 4 s, for
        /// example, it starts a random idle sub-state and picks a new random delay. In
        /// ReadyToCombine the timer is reset on every call.
        /// </summary>
        public override void Update()
        {
            if (MainState != ObjectState.ReadyToCombine)
            {
                _currentTimeIdle += Time.deltaTime;

                if (_currentTimeIdle < _maxPlayTimeIdle)
                {
                    return;
                }
                
                StartPlayRandomAtiveIdleSubState();
            }

            _currentTimeIdle = 0f;
            _maxPlayTimeIdle = randomPlayTime;
        }

        public override void Destroy()
        {
            var dataMgs = new MessageData();
            dataMgs.From = (int)CubeMessageType;
            dataMgs.To = (int) GameSceneMessageType;
            dataMgs.EventType = (int) CubeEventType.DirectDestroyCube;

            // The payload order is the message layout: CubeStatus.Normal as int, the board
            // position, then the cube type.
            var list = new List<object>();
            list.Add((int) CubeStatus.Normal);
            list.Add(PositionInBoard);
            list.Add(Type);
            dataMgs.Data = list;

            OutputMessageList.Add(dataMgs);

            _isDestroy = true;
        }

        public override void DestroyNoScore()
        {
            Destroy();
        }

        public override void InDirectDestroy()
        {
            Destroy();
        }

        public bool IsCubeMarkAsDestroyed()
        {
            return _isDestroy; 
        }
        
        private void setupNumberToprefab(int value)
        {
            // Zero or a negative value hides the "BonusTime" child instead of showing "+0".
            if (value <= 0)
            {
                SceneObject.Find("BonusTime").gameObject.SetActive(false);
                return;
            }

            if (SceneObject != null)
            {
                SceneObject.Find("BonusTime").gameObject.SetActive(true);
                var uiLabel = SceneObject.Find("BonusTime").GetComponent<TextCtrl>();
                if (uiLabel == null)
                {
                    return;
                }

                uiLabel.Text = "+" + value;
            }
        }

        /// <summary>
        /// Writes the "possessed" animator bool only when it differs from Status.
        /// </summary>
        public void UpdatePossessedState()
        {
            var animComponent = SceneObject.Find("Anim").GetComponent<Animator>();
            bool animatorIsPossessed = Status == CubeStatus.Possessed;
            if (animComponent.GetBool("possessed") != animatorIsPossessed)
            {
                animComponent.SetBool("possessed", animatorIsPossessed);
            }
        }
    }
}
