/*
 * Holds and applies the display state of one map object. Init looks up the object's name and type
 * from its id, registers its normal and broken mesh sources, and resets the animation parameters.
 * The public state methods only record the wanted values and raise a flag. Update, once the base
 * class reports initialized, applies these flags: it builds a sequence label from type, level,
 * rotation and similar fields and plays it, copies colour, alpha and visibility to the renderer,
 * then steps the selection pulse and highlight. So several calls made between two updates collapse
 * into one shown state. Two helpers map angles onto 48 steps of 7.5 degrees and step a rotation
 * toward a target.
 */
using UnityEngine;
using System;
using MapObject = Jalsato.Service.Susanoo.SusanooPlugin.MapObject;
using Jalsato.Ville;

namespace Jalsato.Service.Susanoo.Map
{
    /// <summary>
    /// Mesh sources, sequence playback, positioning and the initialized flag come from
    /// MeshFieldObject; this class adds the state that decides what is played.
    /// </summary>
    public class MeshBuilding :
        MeshFieldObject
    {
        /////////////////////////////////////////////////////////////////
        #region // パラメータ
        /////////////////////////////////////////////////////////////////
        // デフォルトの各種描画情報
        private const string DEFAULT_OBJECT_NAME = "wreck";
        /// <summary>
        /// Fallback used by InitMeshSources when the lookup for the object's own name fails; the
        /// three defaults always replace the lookup's outputs together.
        /// </summary>
        private const string DEFAULT_ARC_PATH = "Susanoo/group/bg.arc";
        private const string DEFAULT_TEXTURE_SHEET_NAME = "texture";
        /// <summary>
        /// Also stands in for an empty object name, where it becomes both the dictionary key and
        /// the normal animationMeshName.
        /// </summary>
        private const string DEFAULT_MESH_NAME = "wreck_normal";
        
        // フィールドオブジェクトの破壊時の描画名
        private const string BREAK_MESH_NAME = "wreck";

        // Rotataionのデータ範囲
        public const int MIN_ROTATION = 1;
        /// <summary>
        /// 48 steps of PITCH_ROTATION (7.5 degrees) make a full 360-degree turn.
        /// </summary>
        public const int MAX_ROTATION = 48;
        private const float PITCH_ROTATION = 7.5f;

        // 連合国旗のデフォルト画像ファイル名
        public const string UNION_FLAG_DEFAULT_NAME = "normal";

        /// <summary>
        /// Pointer state of the building; Other means neither selected nor hovered. Changes between
        /// these values start or reset the scale and colour phases below.
        /// </summary>
        private enum SelectedOrFloatingState
        {
            Other,
            Selected,
            Floating,
        }

        /// <summary>
        /// Steps of the highlight colour loop, advanced once per Update by
        /// UpdateSelectedOrFloatingColor; None means no highlight is running.
        /// </summary>
        public enum SelectedColorPhase
        {
            None,
            Start,
            ToTargetColor,
            ToStartColor,
            Reset,
            Restart,
        }

        /// <summary>
        /// Steps of the selection scale pulse, advanced once per Update by
        /// UpdateSelectedOrFloatingScale; None means no pulse is running.
        /// </summary>
        public enum SelectedScalePhase
        {
            None,
            Start,
            Enlarge,
            ToReduce,
            Reset,
            Restart,
        }

        // 色を変えていくときの目標色
        private const float SELECTED_COLOR_TARGET = 0.5f;
        // 色を変えていくときの比率を変動させる数値
        private const float SELECTED_COLOR_RATIO_GRADATION = 0.067f;

        // 大きさを変えるときの変動させる数値
        private const float SELECTED_CALC_SCALE_GRADATION = 0.03f;
        // 大きさを変える回数
        private const int SELECTED_CALC_SCALE_COUNT_MAX = 2;


        /////////////////////////////////////////////////////////////////
        // 外部からめんどくさい操作をしないようパラメータは隠す
        /////////////////////////////////////////////////////////////////
        // パラメータ保持用
        private string fieldObjectName;
        private uint fieldObjectId;
        private MasterFieldObject.ObjectType fieldObjectType;
        private bool isBreak;
        /// <summary>
        /// Set only for id 304000 and read only for ARTILLERY sequences, where it adds the sight
        /// pair.
        /// </summary>
        private bool isRapidRay;
        private string fenceType;
        private int level;
        private int rotation;
        private int sight;
        private int volume;
        private string animationLabel;
        /// <summary>
        /// True for a fixed list of ids set in Init; read only for GENERAL_FACILITY objects, where
        /// it puts the animation label in front of the grade.
        /// </summary>
        private bool hasAnimationLable;
        private string unionFlagName = UNION_FLAG_DEFAULT_NAME;
        /// <summary>
        /// Mesh key passed to PlaySequence: the object's own name normally, BREAK_MESH_NAME after
        /// Break; InitMeshSources registers both as keys in meshSources.
        /// </summary>
        private string animationMeshName;
        private bool updateAnimationFlag;    // アニメーションの更新が必要なとき、trueにする
        private Color color;
        private bool updateColorFlag;
        /// <summary>
        /// Opacity in percent; UpdateMaterialColor divides it by 100, so 100 means fully opaque.
        /// </summary>
        private int alpha;
        private bool updateAlphaFlag;
        private bool isVisible;
        private bool updateVisibilityFlag;
        private SelectedColorPhase selectedColorPhase;
        private SelectedScalePhase selectedScalePhase;
        /// <summary>
        /// Step counter; multiplied by SELECTED_COLOR_RATIO_GRADATION it gives the Lerp factor.
        /// </summary>
        private int selectedColorAmount;
        private Color selectedStartColor;
        private Color selectedTargetColor;
        private int selectedScaleCount;
        /// <summary>
        /// Scale saved at the start of a pulse; Reset writes it back exactly.
        /// </summary>
        private Vector3 selectedStartScale = Vector3.one;
        private Vector3 selectedCalculateScale;
        private SelectedOrFloatingState selectedOrFloatingState;

        /////////////////////////////////////////////////////////////////
        // 描画系初期化
        /////////////////////////////////////////////////////////////////
        public void Init(ref MapObject obj)
        {
            // The name must be looked up before InitMeshSources, which reads fieldObjectName; the
            // id is kept because GetAnimationSequenceName compares it against fixed ids.
            fieldObjectId = obj.fieldObjectId;
            fieldObjectName = MasterFieldObject.GetLwfNameById(obj.fieldObjectId);
            fieldObjectType = MasterFieldObject.GetObjectTypeById(obj.fieldObjectId);
            InitMeshSources(ref obj);
            
            // パラメータ１回だけ初期化
            updateAnimationFlag = false;
            // Colour, alpha value, visibility and selection fields are not touched here, so an
            // updateColorFlag or updateVisibilityFlag raised before Init still applies on the
            // first initialized update.
            updateAlphaFlag = false;
            isBreak = false;
            fenceType = "ONLY";
            level = 1;
            rotation = 1;
            sight = 1;
            volume = 1;

            animationLabel = "IDLE";
            hasAnimationLable = false;
            // Only these ids get an animation pair in their sequence name; other general
            // facilities play by grade alone.
            switch (obj.fieldObjectId)
            {
                // 小
                case 104000:
                // 中
                case 106000:
                // 大
                case 107000:
                // 特大
                case 108000:
                // 最大 
                case 109000:
                // 特大
                case 116000:
                    hasAnimationLable = true;
                    break;
                default:
                    break;
            }

            isRapidRay = false;
            // 高速レイ
            if (obj.fieldObjectId == 304000)
            {
                isRapidRay = true;
            }
        }

        /////////////////////////////////////////////////////////////////
        // 描画情報の初期化
        /////////////////////////////////////////////////////////////////
        void InitMeshSources(ref MapObject obj)
        {
            /// めんどくさいことを奥にしまい込む
            // fieldObjectName, arcPath, textureSheetName, meshNameをasset bundleから読み込んで
            if (fieldObjectName == string.Empty)
            {
                // An empty name from the master lookup falls back to the default mesh name.
                fieldObjectName = DEFAULT_MESH_NAME;
            }

            string arcPath;
            string textureSheetName;
            string meshName;
            // The return value says whether the name was found; on failure all three outputs are
            // replaced by the defaults.
            if (!GetMeshSourcesNecessaryInfo(fieldObjectName, out arcPath, out textureSheetName, out meshName))
            {
                arcPath = DEFAULT_ARC_PATH;
                textureSheetName = DEFAULT_TEXTURE_SHEET_NAME;
                meshName = DEFAULT_MESH_NAME;
            }

            // A new dictionary is built on each Init, so calling Init again drops the sources of
            // the previous object.
            meshSources = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<MeshSource>>();
            meshSources.Add(fieldObjectName, new System.Collections.Generic.List<MeshSource> { new MeshSource(arcPath, textureSheetName, meshName) });


            // Registers the broken mesh under the same key that Break puts into animationMeshName.
            // The indexer is used instead of Add, so an object whose own name is also "wreck"
            // overwrites its entry instead of throwing a duplicate-key exception. Its outputs are
            // used whatever the lookup returns.
            GetMeshSourcesNecessaryInfo("wreck", out arcPath, out textureSheetName, out meshName);
            meshSources["wreck"] = new System.Collections.Generic.List<MeshSource> { new MeshSource(arcPath, textureSheetName, meshName) };

            animationMeshName = fieldObjectName;
        }

        /////////////////////////////////////////////////////////////////
        public void Move(Vector3 gridPos, float coefficientOfPriority)
        {
            SetGridPosition(gridPos, coefficientOfPriority);
        }

        public void Scaling(float scale)
        {
            SetScale(scale);
        }

        public void SetNonAnimationUpdateMode()
        {
            SetFreeze();
        }

        /////////////////////////////////////////////////////////////////
        // アニメーション及びパラメータ切り替え
        /////////////////////////////////////////////////////////////////
        // 建物が壊れたとき
        public void Break()
        {
            // Only switches the mesh. animationLabel is kept, but GetAnimationSequenceName ignores
            // it while isBreak is set and returns the root sequence of the object name.
            isBreak = true;
            animationMeshName = BREAK_MESH_NAME;
            updateAnimationFlag = true;
        }
        // トラップが明かされたとき（防御のトラップ職人時のみ）

        public void BreakTrap()
        {
            // For TRAP objects this yields "animation@:DEAD|grade@n", differing from Idle only in
            // the label.
            animationLabel = "DEAD";
            updateAnimationFlag = true;

            isBreak = false;
            animationMeshName = fieldObjectName;
        }

        public void Idle()
        {
            // Each state method here works the same way: record the value, raise
            // updateAnimationFlag and undo any Break by restoring the normal mesh. Nothing plays
            // until the next Update, and only the last state set before it is shown.
            animationLabel = "IDLE";
            updateAnimationFlag = true;

            isBreak = false;
            animationMeshName = fieldObjectName;
        }


        public void Appear()
        {
            animationLabel = "APPEAR";
            updateAnimationFlag = true;

            isBreak = false;
            animationMeshName = fieldObjectName;
        }

        public void Hide()
        {
            animationLabel = "HIDE";
            updateAnimationFlag = true;

            isBreak = false;
            animationMeshName = fieldObjectName;
        }

        public void Fire()
        {
            animationLabel = "FIRE";
            updateAnimationFlag = true;

            isBreak = false;
            animationMeshName = fieldObjectName;
        }

        public void Action()
        {
            animationLabel = "ACTION";
            updateAnimationFlag = true;

            isBreak = false;
            animationMeshName = fieldObjectName;
        }

        public void Attack1()
        {
            // Uses the same FIRE label as Fire.
            animationLabel = "FIRE";
            updateAnimationFlag = true;

            isBreak = false;
            animationMeshName = fieldObjectName;
        }

        public void Attack2()
        {
            // 今は同じだけどそのうち変化するかも
            Attack1();
        }

        // 向きを変える　変わった向きをサーバから受け取る必要がある
        public void ChangeRotation(int rotate)
        {
            // Used as given, without range checks, in the rotate@ pair, which appears only in
            // ARTILLERY sequences.
            rotation = rotate;
            updateAnimationFlag = true;

            isBreak = false;
            animationMeshName = fieldObjectName;
        }

        // 建物のレベル変更
        public void ChangeLevel(int lv)
        {
            level = lv;
            updateAnimationFlag = true;

            isBreak = false;
            animationMeshName = fieldObjectName;
        }

        // オブジェクトの見える範囲を変える　高速レイ時のみ
        public void ChangeSight(int s)
        {
            // Shows up only in ARTILLERY sequences with isRapidRay set.
            sight = s;
            updateAnimationFlag = true;

            isBreak = false;
            animationMeshName = fieldObjectName;
        }
        // 資源の量を変える　資源施設のみ
        public void ChangeVolume(int v)
        {
            // Read only for RESOURCE_FACILITY objects other than id 103000.
            volume = v;
            updateAnimationFlag = true;

            isBreak = false;
            animationMeshName = fieldObjectName;
        }

        // 旗の画像を変える　旗と国家イベとりで使う
        public void ChangeUnionFlag(string name)
        {
            // Read by sequences for GENERAL_FACILITY id 110000, UNION_FLAG and UNION_GATE.
            unionFlagName = name;
            updateAnimationFlag = true;

            isBreak = false;
            animationMeshName = fieldObjectName;
        }

        // 柵の変更　柵のみ
        public void ChangeFenceType(bool isExistLeft, bool isExistRight)
        {
            // Maps the two neighbour flags to BOTH, RIGHT, LEFT or ONLY. For example, a level 2
            // fence with only a left neighbour plays "grade@2|type@:LEFT".
            if (isExistLeft && isExistRight)
            {
                fenceType = "BOTH";
            }
            else if (isExistRight)
            {
                fenceType = "RIGHT";
            }
            else if (isExistLeft)
            {
                fenceType = "LEFT";
            }
            else
            {
                fenceType = "ONLY";
            }

            updateAnimationFlag = true;

            isBreak = false;
            animationMeshName = fieldObjectName;
        }

        /////////////////////////////////////////////////////////////////
        // パラメータ変更
        /////////////////////////////////////////////////////////////////
        // 透明度を変えたい場合、alphaを変える
        public void ChangeAlpha(int a)
        {
            // No range check here; the material's alpha becomes a/100 at the next update, so 40
            // gives 0.4.
            alpha = a;
            updateAlphaFlag = true;
        }
        // 色を変えたい場合、colorを変える
        public void ChangeColor(Color c)
        {
            // Only r, g and b are applied later; the material keeps its current alpha.
            color = c;
            updateColorFlag = true;
        }

        // 見えなくしたい場合、visibilityを変更する
        public void Visible()
        {
            // Toggles only renderer.enabled at the next update; the GameObject stays active,
            // unlike Disappear.
            isVisible = true;
            updateVisibilityFlag = true;
        }

        public void InVisible()
        {
            isVisible = false;
            updateVisibilityFlag = true;
        }

        /////////////////////////////////////////////////////////////////
        // 画面から消滅消し去る
        /////////////////////////////////////////////////////////////////
        public void Disappear()
        {
            // Deactivates the whole GameObject instead of hiding the renderer; the check skips
            // SetActive when the object is already inactive.
            if (gameObject.activeSelf == true)
            {
                gameObject.SetActive(false);
            }
        }

        /////////////////////////////////////////////////////////////////
        #endregion // パラメータ
        /////////////////////////////////////////////////////////////////

        /////////////////////////////////////////////////////////////////
        #region // 更新
        /////////////////////////////////////////////////////////////////
        public override void Update()
        {
            // 初期化が完了してから更新できるように
            if (initialized)
            {
                // 更新の時に切り替えたいものは、updateがtrueのときに切り替える
                UpdateAnimation();
                UpdateMaterialColor();
                UpdateVisibility();
                // Order matters: colour and alpha are written after the sequence starts, and the
                // selection step runs last, so a highlight starting in this update captures the
                // colour just applied.
                UpdateSelectedOrFloating();
            }

            // base.Update runs whether or not initialization has finished.
            base.Update();
        }

        // アニメーションの変更が必要なら
        void UpdateAnimation()
        {
            if (updateAnimationFlag == false)
            {
                return;
            }

            // The sequence name is built from the fields at play time, so it reflects every change
            // made since the last update.
            PlaySequence(GetAnimationSequenceName(), animationMeshName: animationMeshName);

            // 更新が終わったらfalseに
            updateAnimationFlag = false;
        }


        void UpdateMaterialColor()
        {
            // 色を切り替えるとき
            if (updateColorFlag)
            {
                // Keeps the material's current alpha, so ChangeColor and ChangeAlpha act
                // independently.
                gameObject.renderer.material.color = new Color(color.r, color.g, color.b, gameObject.renderer.material.color.a);
                updateColorFlag = false;
            }

            // 透明度を切り替えるとき
            if (updateAlphaFlag)
            {
                // If both flags are set in one update, the new colour is written first and the
                // alpha is applied on top of it.
                gameObject.renderer.material.color = new Color(
                    gameObject.renderer.material.color.r,
                    gameObject.renderer.material.color.g,
                    gameObject.renderer.material.color.b,
                    (float)alpha / 100);
                updateAlphaFlag = false;
            }
        }

        void UpdateVisibility()
        {
            if (updateVisibilityFlag)
            {
                // Only the renderer is switched; the component keeps updating while hidden.
                renderer.enabled = isVisible;
                updateVisibilityFlag = false;
            }
        }

        // 更新したアニメーション設定に合わせてシーケンスを更新
        string GetAnimationSequenceName()
        {
            // Labels are "key@value" pairs joined by "|": "@:" comes before text values and "@"
            // before numbers. The type decides which pairs appear and in what order.
            string sequenceName;

            if (isBreak)
            {
                // A broken object plays its root sequence regardless of type, level or label.
                sequenceName = "_root@:" + fieldObjectName;
            }
            else
            {
                if (fieldObjectType == MasterFieldObject.ObjectType.FENCE_FACILITY)
                { 
                    // 柵の時
                    sequenceName = "grade@" + level.ToString() + "|type@:" + fenceType;
                }
                else if (fieldObjectType == MasterFieldObject.ObjectType.ARTILLERY)
                {
                    // 大砲の時
                    sequenceName = "animation@:" + animationLabel + "|grade@" + level.ToString() + "|rotate@" + rotation.ToString();

                    // Example: FIRE at level 2 facing step 5 gives
                    // "animation@:FIRE|grade@2|rotate@5", and a rapid-ray object with sight 3
                    // appends "|sight@3".
                    if (isRapidRay)
                    {
                        sequenceName += "|sight@" + sight.ToString();
                    }
                }
                else if (fieldObjectType == MasterFieldObject.ObjectType.GENERAL_FACILITY)
                {
                    // 一般施設(国家イベとりと拠点設置エリア以外)
                    sequenceName = "grade@" + level.ToString();

                    // Pairs are prepended, so with both checks true the order would be flag,
                    // animation, grade.
                    if (hasAnimationLable)
                    {
                        // アニメーションラベルを持って
                        sequenceName = "animation@:" + animationLabel + "|" + sequenceName;
                    }

                    if (fieldObjectId == 110000)
                    {
                        // 旗があるもの
                        sequenceName = "flag@:" + unionFlagName + "|" + sequenceName;
                    }
                }
                else if (fieldObjectType == MasterFieldObject.ObjectType.UNION_FLAG)
                {
                    // 国家イベとり
                    sequenceName = "flag@:" + unionFlagName + "|grade@" + level.ToString();
                }
                else if (fieldObjectType == MasterFieldObject.ObjectType.TRAP)
                {
                    // トラップ
                    sequenceName = "animation@:" + animationLabel + "|grade@" + level.ToString();
                }
                else if (fieldObjectType == MasterFieldObject.ObjectType.RESOURCE_FACILITY)
                {
                    // 貯蔵施設以外
                    if (fieldObjectId != 103000)
                    {
                        // Example: level 3 with volume 2 gives "grade@3|volume@2"; id 103000 gets
                        // the grade pair only.
                        sequenceName = "grade@" + level.ToString() + "|volume@" + volume.ToString();
                    }
                    else
                    {
                        // 貯蔵施設
                        sequenceName = "grade@" + level.ToString();
                    }
                }
                else if (fieldObjectType == MasterFieldObject.ObjectType.UNION_GATE)
                {
                    // 国家イベとりに立てる拠点コンテナ
                    sequenceName = "flag@:" + unionFlagName + "|grade@" + level.ToString();
                }
                else
                {
                    // Any other type plays by grade alone.
                    sequenceName = "grade@" + level.ToString();
                }
            }

            return sequenceName;
        }

        // 座標情報以外の部分で受け取る情報（Rotationの情報）を取得する（backing時の部分だけを置き換え）
        public int GetRotationByAngle(float angle)
        {
            // Brings angles of 360 or more into one turn; % already leaves a value below 360, so
            // the body runs once. Negative angles pass through unchanged.
            while (angle >= 360.0f)
            {
                angle %= 360.0f;
            }

            if (angle != 0.0f)
            {
                // Mirrors the angle so steps count the other way round. 0 is left alone because
                // 360 would give step 49.
                angle = 360.0f - angle;
            }

            // Floors to a 7.5-degree step and shifts to 1-based. Example: 90 mirrors to 270, and
            // 270 / 7.5 = 36 gives 37. 3 mirrors to 357, 47.6 floors to 47, giving 48.
            return Mathf.FloorToInt(angle / PITCH_ROTATION) + 1;;
        }
        
        /// <summary>
        /// Moves a rotation step toward the step for angle by diff / stateTimer steps, going the
        /// shorter way round the 48-step circle. The rotation parameter hides the field of the same
        /// name, so the field stays unchanged and the result is only returned.
        /// </summary>
        public int CalculateRotation(int rotation, float angle, ref MapObject obj)
        {
            int tickCount = 0;
            bool isPulus = false;

            if (angle != 0.0f)
            {
                angle = 360.0f - angle;
            }
            
            // Adding half a pitch turns the later floor into rounding to the nearest step: 90
            // gives 270 + 3.75 = 273.75, then 36.5, then step 37.
            angle += PITCH_ROTATION / 2;

            // Wraps a value pushed past a full turn back near 0, e.g. angle 2 gives 361.75, then
            // 1.75, then step 1.
            if (angle > 360.0f)
            {
                angle -= 360.0f;
            }

            int newRotation = Mathf.FloorToInt(angle / PITCH_ROTATION) + 1;

            // isPulus is true when the target lies less than half a turn ahead going upward. Up to
            // 24 that means rotation through rotation+23. Above 24 the range wraps: from 40,
            // targets 41..48 and 1..16 count as ahead.
            if (rotation <= 24)
            {
                if (rotation <= newRotation && (rotation + 24) > newRotation)
                {
                    isPulus = true;
                }
            }
            else
            {
                if (newRotation > rotation)
                {
                    isPulus = true;
                }
                else if ((rotation - 24) >= newRotation)
                {
                    isPulus = true;
                }
            }

            // Shortest distance on the circle: from 40 to 5 is 35 directly, so the other way, 48 -
            // 35 = 13, is used.
            int diff = Math.Abs(rotation - newRotation);

            if (diff > 24)
            {
                diff = 48 - diff;
            }

            // A zero timer would divide by zero; it is logged instead, and tickCount stays 0, so
            // the rotation comes back unchanged.
            if (obj.stateTimer == 0)
            {
                ErrorEngine.LogWarning("unexpected state timer value for rotation. map object id = " + obj.id.ToString());
            }
            else
            {
                // Integer division: 13 steps over a timer of 2 moves 6 steps now, and a timer
                // larger than the distance moves none.
                tickCount = diff / obj.stateTimer;
            }

            if (isPulus == true)
            {
                rotation += tickCount;

                // Example: 46 + 6 = 52 wraps to 4.
                if (rotation > 48)
                {
                    rotation -= 48;
                }
            }
            else
            {
                // 符合反転対応
                int tmpOldrotation = rotation;

                // Example: from 3, stepping back 6 falls below 1, so 48 - (6 - 3) = 45, the same
                // as counting 2, 1, 48, 47, 46, 45.
                rotation -= tickCount;

                if (rotation < 1)
                {
                    // rotation = 0 の左側をカウントする
                    rotation = 48 - (tickCount - tmpOldrotation);
                }
            }
            return rotation;
        }
        
        #endregion // 更新
        /////////////////////////////////////////////////////////////////

        /////////////////////////////////////////////////////////////////
        #region // 選択状態、非選択状態のオブジェクトの挙動
        /////////////////////////////////////////////////////////////////
        public void Selected()
        {
            // Acts only on a change of state. From hover, no new pulse starts and a pulse still
            // running is sent to Reset; from Other, a new pulse starts. A colour loop that is
            // already running continues without restarting.
            if (selectedOrFloatingState != SelectedOrFloatingState.Selected)
            {
                if (selectedOrFloatingState == SelectedOrFloatingState.Floating)
                {
                    if (selectedScalePhase != SelectedScalePhase.None)
                    {
                        selectedScalePhase = SelectedScalePhase.Reset;
                    }
                }
                else
                {
                    selectedScalePhase = SelectedScalePhase.Start;
                }

                if (selectedColorPhase == SelectedColorPhase.None)
                {
                    selectedColorPhase = SelectedColorPhase.Start;
                }
                selectedOrFloatingState = SelectedOrFloatingState.Selected;
            }
        }

        public void Floating()
        {
            // ホバリング中
            if (selectedOrFloatingState != SelectedOrFloatingState.Floating)
            {
                // Hover starts only the colour loop; only selection starts a scale pulse.
                if (selectedColorPhase == SelectedColorPhase.None)
                {
                    selectedColorPhase = SelectedColorPhase.Start;
                }
                selectedOrFloatingState = SelectedOrFloatingState.Floating;
            }
        }

        public void NoSelectedOrFloating()
        {
            // Running phases go to Reset rather than None, so the next update restores the saved
            // scale and colour before stopping.
            if (selectedOrFloatingState != SelectedOrFloatingState.Other)
            {
                if (selectedScalePhase != SelectedScalePhase.None)
                {
                    selectedScalePhase = SelectedScalePhase.Reset; 
                }
                if (selectedColorPhase != SelectedColorPhase.None)
                {
                    selectedColorPhase = SelectedColorPhase.Reset;
                }
                selectedOrFloatingState = SelectedOrFloatingState.Other;
            }

        }

        /// <summary>
        /// Scale and colour advance independently, one step each per update.
        /// </summary>
        void UpdateSelectedOrFloating()
        {
            // 大きさの制御中
            if (selectedScalePhase != SelectedScalePhase.None)
            {
                UpdateSelectedOrFloatingScale();
            }

            // 色の制御中
            if (selectedColorPhase != SelectedColorPhase.None)
            {
                UpdateSelectedOrFloatingColor();
            }
        }

        /// <summary>
        /// One pulse takes five updates: Start and Enlarge each add 0.03 to x and y with z
        /// untouched, ToReduce subtracts twice, and Reset writes back the exact saved scale to
        /// clear any float drift. Example: 1, 1.03, 1.06, 1.03, 1.00, then the saved 1.
        /// </summary>
        void UpdateSelectedOrFloatingScale()
        {
            // フェールドオブジェクトの大きさを変えたいとき
            switch (selectedScalePhase)
            {
                // 選択されたとき
                case SelectedScalePhase.Start:
                    // 今の大きさを保存する
                    selectedStartScale = transform.localScale;

                    selectedCalculateScale = new Vector3(SELECTED_CALC_SCALE_GRADATION, SELECTED_CALC_SCALE_GRADATION, 0);
                    selectedScaleCount = 0;

                    // 大きくしていく
                    transform.localScale += selectedCalculateScale;
                    selectedScaleCount++;
                    
                    // 大きくしている
                    selectedScalePhase = SelectedScalePhase.Enlarge;
                    break;

                // 大きくしているとき
                case SelectedScalePhase.Enlarge:
                    // カウント数分大きくしていく
                    transform.localScale += selectedCalculateScale;
                    selectedScaleCount++;

                    //カウントがMAXになった時、小さくしていくようにする
                    if (selectedScaleCount >= SELECTED_CALC_SCALE_COUNT_MAX)
                    {
                        selectedScalePhase = SelectedScalePhase.ToReduce;
                        selectedScaleCount = 0;
                    }
                    break;

                // 小さくしていくとき
                case SelectedScalePhase.ToReduce:
                    transform.localScale -= selectedCalculateScale;
                    selectedScaleCount++;

                    //カウントがMAXになったときリセットができるようにする
                    if (selectedScaleCount >= SELECTED_CALC_SCALE_COUNT_MAX)
                    {
                        selectedScalePhase = SelectedScalePhase.Reset;
                        selectedScaleCount = 0;
                    }
                    break;
                
                case SelectedScalePhase.Reset:
                    // Writing back the saved scale also undoes a pulse cut short while enlarged.
                    transform.localScale = selectedStartScale;
                    selectedScalePhase = SelectedScalePhase.None;
                    break;

                case SelectedScalePhase.Restart:
                    // Restores the saved scale, then begins a new pulse from it on the next
                    // update.
                    transform.localScale = selectedStartScale;
                    selectedScalePhase = SelectedScalePhase.Start;
                    break;
            }
        }

        /// <summary>
        /// Loops between the colour saved at Start and mid grey until Reset. The Lerp factor grows
        /// by 0.067 per update, so at step 15 it reaches 1.005; Color.Lerp clamps that to 1, the
        /// colour reaches the end value, and the phase flips on the following update.
        /// </summary>
        void UpdateSelectedOrFloatingColor()
        {
            switch (selectedColorPhase)
            {
                // 選択されたとき
                case SelectedColorPhase.Start:
                    selectedStartColor = renderer.material.color;
                    // The three-argument Color has alpha 1, so for a material faded by ChangeAlpha
                    // the loop also moves alpha toward opaque and back.
                    selectedTargetColor = new Color(SELECTED_COLOR_TARGET, SELECTED_COLOR_TARGET, SELECTED_COLOR_TARGET);
                    selectedColorAmount = 1;
                    
                    // 色を補完で変化させる
                    renderer.material.color = Color.Lerp(selectedStartColor, selectedTargetColor, SELECTED_COLOR_RATIO_GRADATION * selectedColorAmount);
                    selectedColorAmount++;

                    // 変化中
                    selectedColorPhase = SelectedColorPhase.ToTargetColor;
                    break;

                case SelectedColorPhase.ToTargetColor:
                    // Starts from selectedColorAmount 2, because Start already applied step 1.
                    if (renderer.material.color != selectedTargetColor)
                    {
                        renderer.material.color = Color.Lerp(selectedStartColor, selectedTargetColor, SELECTED_COLOR_RATIO_GRADATION * selectedColorAmount);
                        selectedColorAmount++;
                    }
                    else
                    {
                        // 目標色になったとき元の色に戻すフェーズに
                        selectedColorAmount = 1;
                        selectedColorPhase = SelectedColorPhase.ToStartColor;
                    }
                    break;

                case SelectedColorPhase.ToStartColor:
                    // Runs from the target back to the saved colour with the same factor steps.
                    if (renderer.material.color != selectedStartColor)
                    {
                        // 色を補完で変化させる
                        renderer.material.color = Color.Lerp(selectedTargetColor, selectedStartColor, SELECTED_COLOR_RATIO_GRADATION * selectedColorAmount);
                        selectedColorAmount++;
                    }
                    else
                    {
                        // もとの色になったとき目標色に変えるフェーズに
                        selectedColorAmount = 1;
                        selectedColorPhase = SelectedColorPhase.ToTargetColor;
                    }
                    break;
                
                // 選択が外れ通常の色に戻すとき
                case SelectedColorPhase.Reset:
                    // Restores the colour saved at Start, which also replaces any ChangeColor or
                    // ChangeAlpha applied while the highlight was running.
                    renderer.material.color = selectedStartColor;
                    selectedColorPhase = SelectedColorPhase.None;
                    break;

                case SelectedColorPhase.Restart:
                    // Restores the saved colour, then captures it again as the start of a new loop
                    // on the next update.
                    renderer.material.color = selectedStartColor;
                    selectedColorPhase = SelectedColorPhase.Start;
                    break;
            }
        }

        #endregion // 選択状態、非選択状態のオブジェクトの挙動
        /////////////////////////////////////////////////////////////////
    }
}
