/*
 * Makes a UI card draggable between slots of one drag area and onto a delete bin. PointerDown arms
 * a pick, and Update checks the pointer each frame; once it has moved past a small threshold,
 * startDrag turns the pick into a drag. From then on, updateDrag picks a target slot from raycasts
 * under the card. PointerUp either reports a tap, destroys a card released over the bin, or calls
 * placeToTarget, which makes the card the slot's content and sends any card already there to this
 * card's former slot. _home is the slot the card belongs to; _target is the slot it is lit on or
 * heading for.
 */
using System.Linq;
using Assets.Scripts.Services.Events;
using Assets.Scripts.Services.Events.Ui;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.TowerMenu
{
    public class DragObjectBehaviour : TaggedTouchHandlerBehaviour
    {
        /// <summary>
        /// Squared pointer travel in screen pixels beyond which a press becomes a drag; comparing
        /// squares avoids a square root. Moving 12 and 16 pixels gives 144 + 256 = 400, which is
        /// not above the limit, so the press stays a pick; moving 15 and 15 gives 450 and starts a
        /// drag.
        /// </summary>
        private const float PICK_DISTANCE_SQ = 20*20;

        /// <summary>
        /// Fraction of the remaining distance covered each frame while animating, so the card eases
        /// in at a frame-rate dependent speed: from 100 pixels away it moves 40, then 24, then
        /// 14.4.
        /// </summary>
        private const float MOVING_SPEED = 0.4f;

        public Image Selection;

        /// <summary>
        /// When false, a card released over another slot returns to its home slot instead of taking
        /// the new one.
        /// </summary>
        public bool Exchange = true;

        private bool _drag;

        private bool _animation;

        private GameObject _target;

        private GameObject _home;

        /// <summary>
        /// DragArea collider found under the card when the drag starts; slots count as targets only
        /// while the card stays over it.
        /// </summary>
        private GameObject _area;

        private bool _pick;

        private Vector3 _desiredPosition;

        private Vector3 _downPosition;

        private DeleteBinBehaviour _deleteBin;

        private bool _aboveDeleteBin;

        public void Start()
        {
            Selection.enabled = false;
            // The bin is optional; with no object tagged DeleteBin, every bin step is skipped and
            // a card can't be deleted by dropping.
            GameObject bin = GameObject.FindGameObjectWithTag("DeleteBin");
            if (bin != null)
            {
                _deleteBin = bin.GetComponent<DeleteBinBehaviour>();
                _deleteBin.Background = false;
                _deleteBin.Light = false;
            }
        }

        /// <summary>
        /// A press that never became a drag counts as a tap and raises UiButtonPressedEvent. The
        /// bin, where the scene has one, is reset on every release.
        /// </summary>
        public void PointerUp()
        {
            if (_pick)
            {
                if (Tag != null)
                {
                    _eventService.SendMessage(new UiButtonPressedEvent(Tag, gameObject, Data));
                }
            }
            _pick = false;
            if (_deleteBin != null)
            {
                _deleteBin.Background = false;
                _deleteBin.Light = false;
            }
            if (_drag)
            {
                Selection.enabled = false;
                _drag = false;
                if (_aboveDeleteBin)
                {
                    if (_target != null)
                    {
                        var slot = _target.GetComponent<DragSlotBehaviour>();
                        slot.Light = false;
                    }

                    // Whichever of the three card components the object carries gets a Remove call
                    // before the object is destroyed.
                    var weaponCardBehaviour = gameObject.GetComponent<WeaponCardBehaviour>();
                    if (weaponCardBehaviour != null)
                    {
                        weaponCardBehaviour.Remove();
                    }

                    var defenderCard = gameObject.GetComponent<DefenderCardBehaviour>();
                    if (defenderCard != null)
                    {
                        defenderCard.Remove();
                    }

                    var spellCardBehaviour = gameObject.GetComponent<SpellCardBehaviour>();
                    if (spellCardBehaviour != null)
                    {
                        spellCardBehaviour.Remove();
                    }

                    _soundManager.SoundPlayByType("Button_4");
                    Destroy(gameObject);
                }
                else if (_target != null)
                {
                    // With exchange off, the newly lit slot is unlit and the target falls back to
                    // _home, so placeToTarget leaves slot contents as they are.
                    if (!Exchange && _home != null)
                    {
                        var slot = _target.GetComponent<DragSlotBehaviour>();
                        slot.Light = false;
                        _target = _home;
                    }
                    _soundManager.SoundPlayByType("Button_4");
                    placeToTarget();
                }
            }
        }

        public void PointerDown()
        {
            _pick = true;
            _downPosition = Input.mousePosition;
        }

        /// <summary>
        /// Pick and drag don't overlap, because startDrag clears _pick. Once _animation is set, the
        /// card eases toward _desiredPosition every frame; until then it is snapped onto its target
        /// slot every frame.
        /// </summary>
        public void Update()
        {
            if (_pick)
            {
                updatePick();
            }
            else if (_drag)
            {
                updateDrag();
            }
            if (_animation)
            {
                gameObject.transform.position = Vector3.Lerp(gameObject.transform.position, _desiredPosition, MOVING_SPEED);
            }
            else if (_target != null)
            {
                gameObject.transform.position = _target.gameObject.transform.position;
                _desiredPosition = _target.gameObject.transform.position;
            }
        }

        /// <summary>
        /// Puts the card into a slot without a drag; it is also how a displaced card is sent to the
        /// other card's old slot.
        /// </summary>
        public void MoveToSlot(GameObject slot)
        {
            _target = slot;
            placeToTarget();
        }

        /// <summary>
        /// Clears the slot's light, plus and background markers and passes the slot to a defender
        /// or spell card component through Move. Contents change only when the slot differs from
        /// _home, and _home is updated last because the displaced card must be sent to the old
        /// home. Example: A sits in slot 1 and B in slot 2; dropping A on 2 empties slot 1 and
        /// makes A the content of slot 2, and then B's own placement makes it the content of slot
        /// 1.
        /// </summary>
        private void placeToTarget()
        {
            _desiredPosition = _target.gameObject.transform.position;
            if (!_animation)
            {
                gameObject.transform.position = _target.gameObject.transform.position;
            }
            var behaviour = _target.GetComponent<DragSlotBehaviour>();
            behaviour.Light = false;
            behaviour.Plus = false;
            behaviour.Background = false;

            var defenderCard = gameObject.GetComponent<DefenderCardBehaviour>();
            if (defenderCard != null)
            {
                defenderCard.Move(behaviour);
            }

            var spellCardBehaviour = gameObject.GetComponent<SpellCardBehaviour>();
            if (spellCardBehaviour != null)
            {
                spellCardBehaviour.Move(behaviour);
            }
            
            if (_home != _target)
            {
                var content = behaviour.Content;
                if (_home != null && _home.GetComponent<DragSlotBehaviour>().Content == this)
                {
                    _home.GetComponent<DragSlotBehaviour>().Content = null;
                }
                behaviour.Content = this;
                if (content != null)
                {
                    content._animation = true;
                    content.MoveToSlot(_home);
                }
                _home = _target;
            }
        }

        /// <summary>
        /// Only tests whether the pointer has moved far enough from the press point to start a
        /// drag; the Vector2 casts drop z, so only screen x and y count.
        /// </summary>
        private void updatePick()
        {
            Vector2 pickDelta = (Vector2)_downPosition - (Vector2)Input.mousePosition;
            float pickDistanceSq = pickDelta.x*pickDelta.x + pickDelta.y*pickDelta.y;
            if (pickDistanceSq > PICK_DISTANCE_SQ)
            {
                startDrag();
                return;
            }
            var hits = Physics2D.RaycastAll(Input.mousePosition, new Vector3(0, 0, -1));
            bool overTarget = false;
            foreach (var rcHit in hits)
            {
                overTarget = overTarget || rcHit.collider.gameObject == _target;
            }
        }

        /// <summary>
        /// Moves the card to the last sibling position so the UI draws it above the other children.
        /// It also shows the bin background and lights the slot being left, with its plus and
        /// background.
        /// </summary>
        private void startDrag()
        {
            _eventService.SendMessage(new UiDragStartedEvent(gameObject));

            var count = gameObject.transform.parent.transform.childCount;
            gameObject.transform.SetSiblingIndex(count);
            _drag = true;
            _animation = true;
            _pick = false;
            Selection.enabled = true;
            if (_deleteBin != null)
            {
                _deleteBin.Background = true;
                _deleteBin.Light = false;
            }
            if (_target != null)
            {
                var slot = _target.GetComponent<DragSlotBehaviour>();
                slot.Light = true;
                slot.Plus = true;
                slot.Background = true;
            }
            var hits = Physics2D.RaycastAll(gameObject.transform.position, new Vector3(0, 0, -1));
            // The area is fixed from the card's start position, so the card can only be retargeted
            // inside the area it started in.
            _area = hits.Where(h => h.collider.tag == "DragArea").Select(h => h.collider.gameObject).FirstOrDefault();
        }

        /// <summary>
        /// The card eases toward the pointer, but raycasts start at the card's current position, so
        /// targets follow the card rather than the pointer.
        /// </summary>
        private void updateDrag()
        {
            _desiredPosition = Input.mousePosition;
            var hits = Physics2D.RaycastAll(gameObject.transform.position, new Vector3(0, 0, -1));
            var aboveArea = hits.Where(h => h.collider.gameObject == _area).Any();
            _aboveDeleteBin = _deleteBin != null && hits.Where(h => h.collider.gameObject == _deleteBin.gameObject).Any();
            if (_deleteBin != null)
            {
                _deleteBin.Light = _aboveDeleteBin;
            }
            if (aboveArea)
            {
                // Takes the first slot under the card other than the current target; if there is
                // none, the target is kept.
                var target = hits.
                    Where(h => h.collider.gameObject != _target && h.collider.tag == "DragSlot").
                    Select(h => h.collider.gameObject).
                    FirstOrDefault();
                if (target != null)
                {
                    //тайл под курсором
                    if (_target != null)
                    {
                        //удаляем подсвеку старого
                        var oldSlot = _target.GetComponent<DragSlotBehaviour>();
                        oldSlot.Light = false;
                    }
                    var newBehaviour = target.GetComponent<DragSlotBehaviour>();
                    // A closed slot refuses the card, and the target falls back to _home, which is
                    // lit instead.
                    if (newBehaviour.Active())
                    {
                        _target = target;
                        newBehaviour.Light = true;
                    }
                    else
                    {
                        _target = _home;
                        _target.GetComponent<DragSlotBehaviour>().Light = true;
                    }
                }
            }
            else
            {
                // Outside the area the target is unlit; over the bin it is kept unlit, and the
                // release is handled as a delete.
                _target.GetComponent<DragSlotBehaviour>().Light = false;
                if (!_aboveDeleteBin)
                {
                    _target = _home;
                    _target.GetComponent<DragSlotBehaviour>().Light = true;
                }
            }
        }
    }
}
