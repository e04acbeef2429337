/*
 * Builds a procedurally generated neuron racing track on top of a TrackGenerator path, then moves
 * the player along it and turns aim activations into transmitter hits. Generate asks the
 * TrackGenerator for its curve list (MovementData) and builds one SegmentList root per run of
 * curves through GenerateSegment, which places transmitter, Chain, Grelka and Funky nodes, pairs
 * them with low-detail twins in LOD groups and merges passive nodes into combined meshes. After
 * StartRacing, Update calls AdvanceObjectOnPipe each frame; it walks _currentMoveSegment along the
 * curves, reports progress and shows or hides SegmentList entries around the player. Aim callbacks
 * activate, deactivate and recolor nodes, and the node type decides what a completed activation
 * does. Generate must run before PlacePlayerOnTrack, StartRacing or Update movement, because they
 * all read the generated curve data.
 */
namespace R4
{
    using App;
    using App.Controllers;
    using App.Data;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Unity.Components.Events;
    using Unity.Components.Scene;
    using UnityEngine;
    using UnityEngine.Rendering;

    /// <summary>
    /// SceneBind fields are filled by SceneBindContainer.BindObjects in OnInit; the public fields
    /// are inspector settings read mainly by Generate and GenerateSegment.
    /// </summary>
    public class RacingController : ActiveComponent
    {
        /// <summary>
        /// The transform moved along the track; its ShowFPS component, when present and enabled,
        /// drives the per-segment frame-rate record.
        /// </summary>
        [SceneBind("Player")]
        private Transform _player;
        /// <summary>
        /// Its position decides where the hit effect appears in OnTargetActivated: three units from
        /// the node, toward the watcher.
        /// </summary>
        [SceneBind]
        private AimWatcher _aimWatcher;

        /// <summary>
        /// Raised by OnRacingFinished, after the frame-rate summary, once the player moves past the
        /// last curve.
        /// </summary>
        public WeakEvent TrackFinishedEvent = new WeakEvent();
        public Vector3 PlayerDelta;
        /// <summary>
        /// When false, Generate sets Speed to zero after reading the config, so AdvanceObjectOnPipe
        /// keeps the player at its current fraction of the curve.
        /// </summary>
        public bool MoveEnabled = true;
        /// <summary>
        /// Movement multiplier: each second moves the player Speed times the current curve's Speed
        /// times SegmentLength world units. Overwritten from RacingConfigA.Speed when
        /// ReadFromConfig is set.
        /// </summary>
        public float Speed;
        /// <summary>
        /// Scales the node sphere collider: a node with GetRadius 4 gets radius 4 × 0.5 × 1.15 =
        /// 2.3 at the default.
        /// </summary>
        public float ColliderRadiusMul = 1.15f;
        public int Seed;
        /// <summary>
        /// Overwritten by Generate's argument, and also the divisor of the A-to-B config blend, so
        /// segment counter 3 of 5 gets factor 0.6.
        /// </summary>
        public int SegmentCount = 5;
        public int FlightTesselation = 60;
        public float LoadNeuronsPercentage = 0.50f; // at what percentage of the segment we should deactivate the previous segment
        public float LoadNeuronsPercentageCutscene = 0.2f; // at what percentage of the segment we should display the next segment in cutscene
        /// <summary>
        /// Added to one SegmentLength to place the player when there is no cutscene: with
        /// SegmentLength 100 the player moves 75 units forward.
        /// </summary>
        public float PlayerStartDistance = -25;
        /// <summary>
        /// Offset along world forward from the first Normal segment's curve to the ready-game
        /// trigger; a negative value puts the trigger before that curve.
        /// </summary>
        public float ReadyGameDistance = -30;
        public float CutsceneMaxAngle = 180;
        /// <summary>
        /// Lowest segment counter that can become Special; candidates run from here up to the
        /// segment count, inclusive.
        /// </summary>
        public int SpecialSegmentStart = 2;
        /// <summary>
        /// Compared squared against squared distances when looking for a chain neighbour: 60
        /// becomes 3600.
        /// </summary>
        public float ChainRadius = 60;

        /// <summary>
        /// When set, GenerateSegment skips transmitter, Chain, Grelka and Funky setup, so
        /// playable-candidate nodes end up only as passive batched geometry.
        /// </summary>
        public bool DisableNeuronGeneration;
        public float FunkyFlashingSpeed = 5;
        public float ChainShotSpeed = 1;
        public float ChainNeuronFXScale = 5;
        public float GrelkaNeuronFXScale = 1;
        /// <summary>
        /// Caps how many passive nodes per segment are shared out among PassiveMaterials.
        /// </summary>
        public int NumPassiveNeurons = 20;
        public Material ActiveNeuronMaterial1;
        public Material BaseNeuronMaterial;
        public Material GrelkaNeuronMaterial;
        /// <summary>
        /// Each material gets one scene-wide pulsar object and its own batch of randomly chosen
        /// passive nodes.
        /// </summary>
        public List<Material> PassiveMaterials = new List<Material>();
        public GameObject EndTrackObject;
        public List<GameObject> SegmentList = new List<GameObject>();

        public GameObject ChainNeuronFX;
        public GameObject ChainShotFX;
        public GameObject GrelkaNeuronFX;

        public GameObject PassivePulsar;

        /// <summary>
        /// Fraction of passive nodes ReduceNeuronList keeps; 1 or more keeps every node.
        /// </summary>
        public float PassiveNeuronsPercentage = 1;
        public bool ReadFromConfig = true;
        /// <summary>
        /// Straight segments blend from A at the start to B at the end; A alone configures the
        /// opening, flight and cutscene segments, B the finish.
        /// </summary>
        public RacingConfig RacingConfigA;
        public RacingConfig RacingConfigB;
        public RacingConfig RacingCfg;

        public bool PreSegment = true;
        public bool PostSegment = true;
        public GameObject PreSegmentCutsceneObj;
        public GameObject PreSegmentCutsceneScreenObj;
        public GameObject FXTriggerObj;
        public GameObject FlightSphere;
        public float FlightSphereFade = 1;
        public float FlightSphereQpaqueHold = 0.5f;
        public GameObject FlightEnv;
        public bool ENVEnabled = true;

        /// <summary>
        /// Prefab sets for the neuron field; GenerateSegment only ever instantiates entry 0 of the
        /// chosen model, LOD and environment list.
        /// </summary>
        public List<GameObject> NeuronList1 = new List<GameObject>();
        public List<GameObject> NeuronEnvList1 = new List<GameObject>();

        public List<GameObject> NeuronList2 = new List<GameObject>();
        public List<GameObject> NeuronEnvList2 = new List<GameObject>();

        public List<GameObject> NeuronListSpecial = new List<GameObject>();
        public List<GameObject> NeuronEnvListSpecial = new List<GameObject>();

        /// <summary>
        /// Handed to the LODMaster as SwitchDistance, measured relative to the player.
        /// </summary>
        public float LODDistance = 90;
        /// <summary>
        /// When false, the nodes picked for each passive material are taken out of the passive list
        /// but no material batch is built for them.
        /// </summary>
        public bool LODPassiveBatch = true;
        public List<GameObject> NeuronList1LOD = new List<GameObject>();
        public List<GameObject> NeuronList2LOD = new List<GameObject>();
        public List<GameObject> NeuronListSpecialLOD = new List<GameObject>();

        /// <summary>
        /// Reads the model's racing emotions on each access; OnSegmentFinished is its only reader.
        /// </summary>
        private List<Emotion> _emotions { get { return _model.Racing.Emotions; } }
        private LODMaster _LODMaster;
        private float _segmentLength;
        private float _movementHeight;

        /// <summary>
        /// Layer index marking LOD groups; the default 1 is replaced in Generate by the layer named
        /// "LOD", and every node method returns early for a parent on another layer.
        /// </summary>
        private int _LODLayer = 1;
        /// <summary>
        /// Number of children of an LOD group treated as detail levels: the full node at index 0
        /// and its twin at index 1. FX children parented later sit past this count.
        /// </summary>
        private int _LODMaxLevels = 2;

        /// <summary>
        /// Ground-level point the opening flight heads for; set in Generate when starting with the
        /// cutscene and raised by MovementHeight when the FX is placed.
        /// </summary>
        private Vector3 _flightTarget = Vector3.zero;
        private TrackGenerator _pipe;
        private GameObject _pipeGO;
        private GameObject _preScreenObj;
        private GameObject _FXTriggerObj;
        private GameObject _endObject;

        /// <summary>
        /// Index into the TrackGenerator's MovementData of the curve the player is on, not an index
        /// into SegmentList.
        /// </summary>
        private int _currentMoveSegment;
        private int _summonSegment;
        /// <summary>
        /// Index of the SegmentList entry the player is in, raised by OnAdvanceSegmentFinished.
        /// </summary>
        private int _segmentsPassed;
        private int _playableSegmentsPassed;
        /// <summary>
        /// Grows on every neuron, LOD and environment instantiation, giving each copy a unique name
        /// suffix.
        /// </summary>
        private int _neuronsCount;
        private bool _instantiateSegment;
        private bool _racingStarted;

        private int _prevNeuronList;
        /// <summary>
        /// SegmentList entry the player is currently in, used as the key of frame-rate records.
        /// </summary>
        private GameObject _currentSegment;
        private List<GameObject> _segBatches = new List<GameObject>();
        /// <summary>
        /// Starts with two nulls. ClearField drops everything up to and including the first null,
        /// so [null, null, m1] becomes [null, m1], then [m1], and later calls leave it unchanged.
        /// </summary>
        private List<Material> _cachedMats = new List<Material> { null, null };
        /// <summary>
        /// Lowest reported frame rate per segment root, filled by OnFPSDrop and read by
        /// OnRacingFinished.
        /// </summary>
        private Dictionary<GameObject, float> _FPSDict = new Dictionary<GameObject, float>();

        /// <summary>
        /// Makes every level of the LOD group holding node an aimable target: Targets layer,
        /// transmitter and its color, visible shared FX, a fresh tinted material, AimTarget
        /// callbacks and a sphere collider. It can be passed either level, since it works on the
        /// parent group.
        /// </summary>
        private void MakeNeuronActive(GameObject node, Transmitter t)
        {
            Transform parent = node.transform.parent;

            // exclude non node objects
            if (parent.gameObject.layer != _LODLayer)
                return;

            // With groups built by CreateLODObject this is 2, the full node and its twin, unless a
            // group has only one child.
            int levelCount = Mathf.Min(_LODMaxLevels, parent.childCount);
            for (int i = 0; i < levelCount; ++i)
            {
                var child = parent.GetChild(i);
                var childGO = child.gameObject;

                childGO.layer = LayerMask.NameToLayer("Targets");

                var racingNode = Scene.GetOrCreate<RacingNode>(childGO);
                racingNode.Transmitter = t;
                racingNode.TransmitterColor = _view.GetTransmitterColor(t);
                foreach (GameObject item in racingNode.SharedObjects)
                {
                    item.SetActive(true);
                }

                RedrawNode(racingNode);

                var pulsar = childGO.GetComponent<Pulsar>();
                if (pulsar)
                {
                    // A pulsar that is not yet initialised is initialised from its own Parent
                    // before it is enabled.
                    if (!pulsar.IsInited())
                    {
                        pulsar.Init(pulsar.Parent);
                    }
                    pulsar.enabled = true;
                }

                Scene.GetOrCreate<TargetedUI>(childGO);
                var target = Scene.GetOrCreate<AimTarget>(childGO);
                target.enabled = true;

                // Each listener list is cleared before adding, so a node made active again, as a
                // chain neighbour is when the chain shot arrives, keeps one subscription per
                // event.
                target.ActivationDuration = _staticData.Settings.NeuronsActivationTime;
                target.ActivationStarted.Clear();
                target.ActivationStarted.AddListener(OnTargetStarted);

                target.ActivationInterrupted.Clear();
                target.ActivationInterrupted.AddListener(OnTargetInterrupted);

                target.ActivationCompleted.Clear();
                target.ActivationCompleted.AddListener(OnTargetActivated);

                // Grelka nodes get their controller and the longer GrelkaActivationTime;
                // OnTargetActivated sets the normal duration after the first completion.
                if (racingNode.Type == RacingNode.SpecialType.Grelka)
                {
                    var grelkaController = Scene.GetOrCreate<GrelkaController>(childGO);
                    grelkaController.Init();
                    target.ActivationDuration = _staticData.Settings.GrelkaActivationTime;
                }

                var collider = Scene.GetOrCreate<SphereCollider>(childGO);

                collider.center = Vector3.zero;
                collider.radius = racingNode.GetRadius() * 0.5f * ColliderRadiusMul;
                collider.enabled = true;
            }
        }

        /// <summary>
        /// Shows or hides the SharedObjects (Grelka and chain FX) of each level in node's group.
        /// Every level must already carry a RacingNode, which CreateLODObject and MakeNeuronActive
        /// supply.
        /// </summary>
        private void ChangeNeuronSharedObjectsActivity(GameObject node, bool active)
        {
            Transform parent = node.transform.parent;

            // exclude non node objects
            if (parent.gameObject.layer != _LODLayer)
                return;

            int levelCount = Mathf.Min(_LODMaxLevels, parent.childCount);
            for (int i = 0; i < levelCount; ++i)
            {
                var child = parent.GetChild(i);
                var childGO = child.gameObject;

                var racingNode = childGO.GetComponent<RacingNode>();
                var sharedObjects = racingNode.SharedObjects;
                foreach (GameObject item in sharedObjects)
                {
                    item.SetActive(active);
                }
            }
        }

        /// <summary>
        /// Undoes the target setup on each level: collider off, targeted UI hidden, pulsar stopped,
        /// then shared FX hidden. Each level needs a SphereCollider and TargetedUI, added by
        /// MakeNeuronActive, and a Pulsar.
        /// </summary>
        private void MakeNeuronInactive(GameObject node)
        {
            Transform parent = node.transform.parent;

            // exclude non node objects
            if (parent.gameObject.layer != _LODLayer)
                return;

            int levelCount = Mathf.Min(_LODMaxLevels, parent.childCount);
            for (int i = 0; i < levelCount; ++i)
            {
                Transform child = parent.GetChild(i);

                child.GetComponent<SphereCollider>().enabled = false;
                child.GetComponent<TargetedUI>().SwitchUI(false);
                child.GetComponent<Pulsar>().enabled = false;
            }

            ChangeNeuronSharedObjectsActivity(node, false);
        }

        /// <summary>
        /// Gives each level of node's group the plain BaseNeuronMaterial, replacing the per-node
        /// material RedrawNode created.
        /// </summary>
        private void DrawNeuronInactive(GameObject node, bool immediate = true)
        {
            Transform parent = node.transform.parent;

            // exclude non node objects
            if (parent.gameObject.layer != _LODLayer)
                return;

            int levelCount = Mathf.Min(_LODMaxLevels, parent.childCount);
            for (int i = 0; i < levelCount; ++i)
            {
                Transform child = parent.GetChild(i);

                var rend = child.GetComponent<MeshRenderer>();
                if (rend)
                {
                    rend.material = BaseNeuronMaterial;
                }
            }
        }

        /// <summary>
        /// Returns the integers from a up to b - 1 in random order, or an empty list when b is not
        /// above a. Example: (2, 6) gives some order of 2, 3, 4, 5.
        /// </summary>
        private List<int> GetShuffledList(int a, int b)
        {
            var shufIndices = new List<int>();
            for (int i = a; i < b; ++i)
            {
                shufIndices.Add(i);
            }

            Extensions.Shuffle(shufIndices);
            return shufIndices;
        }

        /// <summary>
        /// Returns indices into neurons in shuffled order, leaving out every node whose RacingNode
        /// carries exclude; every node must have a RacingNode. Since tmp is a permutation of
        /// 0..Count-1, each tmp[i] is a valid index and each index is checked exactly once.
        /// </summary>
        private List<int> GetShuffledList(List<Transform> neurons, Transmitter exclude)
        {
            var tmp = GetShuffledList(0, neurons.Count);
            var shufIndices = new List<int>();

            foreach (var i in tmp)
            {
                var racingNode = neurons[tmp[i]].GetComponent<RacingNode>();
                if (racingNode.Transmitter != exclude)
                {
                    shufIndices.Add(tmp[i]);
                }
            }

            return shufIndices;
        }

        /// <summary>
        /// Keeps the lowest rate ShowFPS reports per current segment, only while ShowFPS is enabled
        /// and a segment has been entered. Example: a segment holding 40 that reports 30 is logged
        /// and replaced by 30; a later report of 45 leaves 30 in place.
        /// </summary>
        private void OnFPSDrop(float fps)
        {
            var fpsInfo = _player.GetComponent<ShowFPS>();
            if (fpsInfo != null && fpsInfo._enabled && _currentSegment != null)
            {
                float current = 0;
                if (_FPSDict.TryGetValue(_currentSegment, out current))
                {
                    if (fps < current)
                    {
                        Debug.Log("DROP DETECTED on " + _currentSegment.name + ": " + fps);
                        _FPSDict.Remove(_currentSegment);
                    }
                    else
                    {
                        return;
                    }
                }
                _FPSDict.Add(_currentSegment, fps);
            }
        }

        /// <summary>
        /// Builds the whole track: runs TrackGenerator.GenerateSmooth, creates one SegmentList
        /// entry per run of curves, places the player and the ready-game trigger, and leaves only
        /// the first one or two segments active. startWithCutscene puts two flight segments in
        /// front and hides the pipe until the flight sphere reaches its hold. The only value
        /// returned is true.
        /// </summary>
        public bool Generate(int segmentCount, bool startWithCutscene = false, Texture2D cutSceneTexture = null)
        {
            var fpsInfo = _player.GetComponent<ShowFPS>();
            if (fpsInfo && fpsInfo._enabled)
            {
                fpsInfo.DropEvent.AddListener(OnFPSDrop);
            }

            SegmentCount = segmentCount;
            _pipe = GetComponent<TrackGenerator>();

            if (startWithCutscene)
            {
                Transform marker = this.transform;
                // Default flight target 100 units ahead, kept when TextureZoneMarkers or its
                // marker is missing.
                _flightTarget = Vector3.forward * 100;

                _preScreenObj = GameObject.Instantiate(PreSegmentCutsceneScreenObj);
                _preScreenObj.transform.localPosition += Vector3.up * _pipe.MovementHeight;
                var texZones = Scene.Find<TextureZoneMarkers>();
                if (texZones == null)
                {
                    Log.Warning("trying to generate flew cut scene but TextureZoneMarkers componen not found in scene");
                }
                else
                {
                    marker = texZones.SetTextureAndGetMarker(cutSceneTexture);
                    if (marker)
                    {
                        // Taken at ground level, MovementHeight below the marker;
                        // OnStartFlightCollision adds the height back when it places the FX.
                        _flightTarget = marker.position - Vector3.up * _pipe.MovementHeight;
                    }
                    else
                    {
                        Log.Warning("StartMarker null. Picking default position.");
                    }
                }
            }

            // Passes _cachedMats to the color set; RedrawNode appends each node material it
            // creates to this list afterwards.
            _view.ColorSet.SetPrivateMats(_cachedMats);
            var LODmasterGO = new GameObject();
            LODmasterGO.name = "LODMaster";
            _LODMaster = LODmasterGO.AddComponent<LODMaster>();
            _LODMaster.SwitchDistance = LODDistance;
            _LODMaster.RelativeObject = _player.gameObject;
            _LODMaster.LODObjects.Add(null);
            _LODMaster.LODObjects.Add(null);
            // Set before any segment is generated, because CreateLODObject and BatchByDistance tag
            // their groups with this layer and the node methods filter on it.
            _LODLayer = LayerMask.NameToLayer("LOD");

            _pipe.SegmentCount = segmentCount;
            _pipe.FlightTesselation = FlightTesselation;
            _pipe.CutsceneMaxAngle = CutsceneMaxAngle;
            // The cutscene prefab is passed only with startWithCutscene; in that case the pipe
            // object stays hidden until OnShowPlayableElements enables it.
            _pipeGO = _pipe.GenerateSmooth(_player, startWithCutscene ? PreSegmentCutsceneObj : null, startWithCutscene, _flightTarget);
            if (startWithCutscene)
            {
                _pipeGO.SetActive(false);
            }
            _segmentLength = _pipe.SegmentLength;
            _movementHeight = _pipe.MovementHeight;

            // Candidate Special counters from SpecialSegmentStart to segmentCount inclusive,
            // shuffled. Example: start 2 and count 5 give 2..5; with NumSpecialSegments 2 the
            // first two shuffled entries are removed, leaving a random pair such as 4 and 2.
            var neuronSegmentIndices = GetShuffledList(SpecialSegmentStart, segmentCount + 1);
            if (neuronSegmentIndices.Count > RacingConfigA.NumSpecialSegments)
            {
                var remove = neuronSegmentIndices.Count - RacingConfigA.NumSpecialSegments;
                neuronSegmentIndices.RemoveRange(0, remove);
            }
            // Sorted ascending so the loop only compares its counter with element 0; the example
            // pair becomes 2, 4.
            neuronSegmentIndices.Sort();

            // ci walks MovementData curve indices while segCount counts created segments; they
            // drift apart because a run of flight, cutscene or turn curves yields one segment or
            // none.
            int ci = 0;
            int segCount = 0;
            SegmentList.Clear();

            if (startWithCutscene)
            {
                SegmentList.Add(GenerateSegment(ci++, SegmentType.Flight, RacingConfigA, segCount++));

                // Moves ci past the run of Flight curves so the Flight2 segment starts at the
                // first curve after them; the Flight2 run is then skipped the same way.
                if (_pipe.MovementData[segCount].Type == CurveType.Flight)
                {
                    while (_pipe.MovementData[++ci].Type == CurveType.Flight)
                    {
                    }
                }

                SegmentList.Add(GenerateSegment(ci++, SegmentType.Flight2, RacingConfigA, segCount++));
                if (_pipe.MovementData[ci].Type == CurveType.Flight2)
                {
                    while (_pipe.MovementData[++ci].Type == CurveType.Flight2)
                    {
                    }
                }
            }
            else
            {
                // Without the cutscene, curve 0 becomes a WarmUp segment holding passive nodes
                // only.
                SegmentList.Add(GenerateSegment(ci++, SegmentType.WarmUp, RacingConfigA, segCount++));
            }

            // Captured before ci moves on: the ready-game trigger is placed relative to the first
            // Normal segment's curve.
            Vector3 inputTarget = _pipe.MovementData[ci].Pos;

            SegmentList.Add(GenerateSegment(ci++, SegmentType.Normal, RacingConfigA, segCount++));

            // Stops one short of the last curve, which is kept for the Finish segment. Straight
            // curves become Normal or Special segments, a Cutscene run becomes one segment, and
            // other curve types create nothing.
            for (int curve = ci; curve < _pipe.MovementData.Count - 1; curve++)
            {
                var curveType = _pipe.MovementData[curve].Type;
                if (curveType == CurveType.Straight)
                {
                    float factor = (1f / SegmentCount) * segCount;
                    RacingConfig rcfg = RacingConfig.Lerp(RacingConfigA, RacingConfigB, factor);
                    var type = SegmentType.Normal;
                    // The segment is Special when the smallest remaining candidate equals the
                    // current counter; that candidate is then consumed.
                    if (neuronSegmentIndices.Count > 0 && neuronSegmentIndices[0] == segCount)
                    {
                        type = SegmentType.Special;
                        neuronSegmentIndices.RemoveAt(0);
                    }

                    SegmentList.Add(GenerateSegment(curve, type, rcfg, segCount++));
                }
                else if (curveType == CurveType.Cutscene)
                {
                    SegmentList.Add(GenerateSegment(curve, SegmentType.Cutscene, RacingConfigA, segCount++));

                    int cutscene = curve;
                    // Finds the end of the Cutscene run; curve is set one before it so the loop's
                    // increment lands on the first non-Cutscene curve.
                    while (_pipe.MovementData[++cutscene].Type == CurveType.Cutscene)
                    {
                    }
                    curve = cutscene - 1;
                }
            }

            // The last curve always becomes the Finish segment, configured by RacingConfigB alone.
            SegmentList.Add(GenerateSegment(_pipe.MovementData.Count - 1, SegmentType.Finish, RacingConfigB, segCount++));

            Speed = ReadFromConfig ? RacingConfigA.Speed : Speed;

            if (!MoveEnabled)
            {
                Speed = 0;
            }

            // Without the cutscene the player starts PlayerStartDistance plus one SegmentLength
            // along world forward; with it, the player is shifted along z by the first curve's z.
            if (!startWithCutscene)
            {
                _player.position += (Vector3.forward * (PlayerStartDistance + _pipe.SegmentLength));
            }
            else
            {
                _player.position += Vector3.forward * _pipe.MovementData[0].Pos.z;
            }

            GameObject go = new GameObject();
            go.name = "ReadyGameCollider";
            // A thin 100 by 100 by 1 trigger box; entering it raises ReadyGamePassed through
            // OnReadyGamePassed.
            BoxCollider collider = go.AddComponent<BoxCollider>();
            collider.size = new Vector3(100, 100, 1);
            collider.isTrigger = true;
            collider.transform.localPosition = Vector3.zero;
            collider.transform.localRotation = Quaternion.identity;
            collider.transform.localScale = Vector3.one;
            go.transform.position = inputTarget + Vector3.forward * ReadyGameDistance;
            go.AddComponent<ColliderScript>().TriggerEnter.AddListener(OnReadyGamePassed);

            // With the cutscene only the Flight segment starts visible, and OnShowPlayableElements
            // swaps in Flight2 later; otherwise WarmUp and the first Normal segment are visible
            // and OnAdvanceSignalReached reveals the rest as the player advances.
            var activeSegments = startWithCutscene ? 1 : 2;
            for (int i = 0; i < SegmentList.Count; ++i)
            {
                SegmentList[i].SetActive(i < activeSegments);
            }

            WarmCache();
            return true;
        }

        /// <summary>
        /// Instantiates both hit-effect prototypes once and destroys them after 0.2 seconds, so
        /// each has been created once before any target is hit.
        /// </summary>
        private void WarmCache()
        {
            var red = GameObject.Instantiate(_view.RedShotFxPrototype);
            var blue = GameObject.Instantiate(_view.ShotFxPrototype);
            GameObject.Destroy(red, 0.2f);
            GameObject.Destroy(blue, 0.2f);
        }

        /// <summary>
        /// Runs one movement step outside Update, snapping the player from its start position onto
        /// the curve at _currentMoveSegment; it needs Generate to have run and also advances by one
        /// frame of Speed.
        /// </summary>
        public void PlacePlayerOnTrack()
        {
            AdvanceObjectOnPipe(_player.gameObject, ref _currentMoveSegment);
        }

        /// <summary>
        /// Until this is called Update leaves the player where it is; OnAdvanceTrackFinished clears
        /// the flag again.
        /// </summary>
        public void StartRacing()
        {
            _racingStarted = true;
        }

        /// <summary>
        /// Scene-bound fields are filled here, before Generate can read _player or _aimWatcher.
        /// </summary>
        protected override void OnInit()
        {
            SceneBindContainer.BindObjects(this);

            Seed = UnityEngine.Random.seed;
        }

        /// <summary>
        /// Gives node its own copy of the Grelka or active material, with _PulseColor set to the
        /// transmitter color for non-Grelka nodes, and records the copy in _cachedMats.
        /// </summary>
        public void RedrawNode(RacingNode node)
        {
            var isGrelka = node.Type == RacingNode.SpecialType.Grelka;
            Material mat = new Material(isGrelka ? GrelkaNeuronMaterial : ActiveNeuronMaterial1);
            mat.name = "Mat_" + node.name;
            if (!isGrelka)
            {
                mat.SetColor("_PulseColor", node.TransmitterColor);
            }
            node.GetComponent<MeshRenderer>().sharedMaterial = mat;
            _cachedMats.Add(mat);
        }

        /// <summary>
        /// Fires a shot effect from a chain root to child 0 of its first proximity group, the
        /// neighbour's full-detail node; OnChainReactionCompleted runs when the controller reports
        /// arrival. Nothing happens without ChainShotFX or a proximity object.
        /// </summary>
        private void TriggerChainReaction(RacingNode rn)
        {
            if (ChainShotFX && rn.ProximityObjects.Count != 0)
            {
                Transform prox = rn.ProximityObjects[0].transform.GetChild(0);
                var chainGO = GameObject.Instantiate(ChainShotFX);
                var chainsCtrl = chainGO.AddComponent<ChainFXController>();
                chainsCtrl.SetFromTo(rn.gameObject, prox.gameObject);
                chainsCtrl.ChainFX = chainGO;
                chainsCtrl.Speed = ChainShotSpeed;
                chainsCtrl.ReachedEvent.AddListener(OnChainReactionCompleted);

                var trail = chainGO.GetComponent<TrailRenderer>();
                // The trail material is copied before tinting, so the transmitter color applies to
                // this shot only.
                Material mat = new Material(trail.material);
                mat.SetColor("_TintColor", rn.TransmitterColor);
                trail.sharedMaterial = mat;
            }
        }

        /// <summary>
        /// Handles the triggers inside the flight environment: "FXTrigger" spawns the cutscene FX
        /// facing the player, "EnvTrigger" spawns the fading sphere that switches to the playable
        /// track.
        /// </summary>
        private void OnStartFlightCollision(GameObject collider, GameObject collidee)
        {
            if (collider.name == "FXTrigger")
            {
                if (FXTriggerObj)
                {
                    _FXTriggerObj = GameObject.Instantiate(FXTriggerObj);
                    _FXTriggerObj.transform.position = _flightTarget + Vector3.up * _pipe.MovementHeight;
                    var lookAt = _FXTriggerObj.GetComponent<LookAt>();
                    if (lookAt)
                    {
                        lookAt.LookAtThis = _player.gameObject;
                    }
                    // The trigger is destroyed only when FXTriggerObj is assigned, so the FX and
                    // FlewCutSceneFXStarted come once per trigger.
                    GameObject.Destroy(collider.gameObject);
                    _viewModel.FlewCutSceneFXStarted.Invoke();
                }
            }
            else
            {
                if (collider.name == "EnvTrigger")
                {
                    if (FlightSphere)
                    {
                        var sphereGO = GameObject.Instantiate(FlightSphere);
                        sphereGO.name = "FLIGHT_SPHERE_ENV";
                        var ctrl = sphereGO.GetComponent<FadeSphereController>();
                        if (ctrl)
                        {
                            ctrl.FadeSpeed = FlightSphereFade;
                            ctrl.FadeHold = FlightSphereQpaqueHold;
                            // Reaching the hold switches to the playable track; leaving it ends
                            // the cutscene FX.
                            ctrl.HoldReached.AddListener(OnShowPlayableElements);
                            ctrl.HoldLeft.AddListener(OnHidePlayableElements);
                            ctrl.Init();
                        }
                    }
                    // Destroyed whether or not FlightSphere is set, so the sphere is spawned at
                    // most once per trigger.
                    GameObject.Destroy(collider.gameObject);
                }
            }
        }

        /// <summary>
        /// Only valid after Generate ran with startWithCutscene, which creates _preScreenObj and
        /// hides the pipe object.
        /// </summary>
        private void OnShowPlayableElements()
        {
            _pipeGO.SetActive(true);
            _preScreenObj.SetActive(false);
            GameObject.Destroy(_preScreenObj);
            _preScreenObj = null;

            // Entry 0 is the Flight segment and entry 1 the Flight2 segment built in Generate's
            // cutscene path.
            SegmentList[0].SetActive(false);
            SegmentList[1].SetActive(true);
        }

        /// <summary>
        /// Raises FlewCutSceneFXEnded and destroys the FX object OnStartFlightCollision created.
        /// </summary>
        private void OnHidePlayableElements()
        {
            _viewModel.FlewCutSceneFXEnded.Invoke();
            GameObject.Destroy(_FXTriggerObj);
        }

        /// <summary>
        /// Raises ReadyGamePassed and destroys the object passed as collider.
        /// </summary>
        private void OnReadyGamePassed(GameObject collider, GameObject collidee)
        {
            _viewModel.ReadyGamePassed.Invoke();
            GameObject.Destroy(collider.gameObject);
        }

        /// <summary>
        /// Both levels of go's LOD group become targets carrying the chain's transmitter t.
        /// </summary>
        private void OnChainReactionCompleted(GameObject go, Transmitter t)
        {
            MakeNeuronActive(go, t);
            //make the reached node active
        }

        /// <summary>
        /// On a Funky node, an interrupted aim calls Hold(false) on its FunkyController and a
        /// started one (OnTargetStarted) calls Hold(true); other node types ignore both events.
        /// </summary>
        private void OnTargetInterrupted(AimTarget sender)
        {
            var rn = sender.GetComponent<RacingNode>();
            if (rn.Type == RacingNode.SpecialType.Funky)
            {
                var fc = sender.GetComponent<FunkyController>();
                fc.Hold(false);
            }
        }

        private void OnTargetStarted(AimTarget sender)
        {
            var rn = sender.GetComponent<RacingNode>();
            if (rn.Type == RacingNode.SpecialType.Funky)
            {
                var fc = sender.GetComponent<FunkyController>();
                fc.Hold(true);
            }
        }

        /// <summary>
        /// Runs when an aim completes. A Grelka's first completion only turns it Simple and
        /// restarts the aim; otherwise the node fires its hit effect, loses its target setup and
        /// either adds its transmitter or, for a Chain root, starts the chain shot.
        /// </summary>
        private void OnTargetActivated(AimTarget sender)
        {
            var rn = sender.GetComponent<RacingNode>();
            var trans = rn.Transmitter;
            bool isChainNeuron = false;

            // Both levels become Simple so the restarted activation, and any later one on the
            // twin, takes the normal path.
            if (rn.Type == RacingNode.SpecialType.Grelka)
            {
                var lodGroup = rn.gameObject.transform.parent;
                int levelCount = Mathf.Min(_LODMaxLevels, lodGroup.childCount);
                for (int i = 0; i < levelCount; ++i)
                {
                    var childGO = lodGroup.GetChild(i).gameObject;
                    childGO.GetComponent<RacingNode>().Type = RacingNode.SpecialType.Simple;
                }

                // The restart uses the normal duration, so a Grelka needs a second, shorter
                // completion before it scores.
                sender.ActivationDuration = _staticData.Settings.NeuronsActivationTime;
                sender.RestartActivation();
                ChangeNeuronSharedObjectsActivity(rn.gameObject, false);

                _viewModel.GrelkaActivated.Invoke(rn.gameObject);
                return;
            }
            else if (rn.Type == RacingNode.SpecialType.Funky)
            {
                var fc = rn.GetComponent<FunkyController>();
                // A Funky node scores whatever transmitter its controller shows at completion, not
                // the one stored on the node.
                trans = fc.GetCurrentTransmitter();
            }
            else if (rn.Type == RacingNode.SpecialType.Chain)
            {
                isChainNeuron = true;
            }

            if (isChainNeuron)
            {
                TriggerChainReaction(rn);
            }

            // Dropper hits use the red effect; every other transmitter uses the standard one.
            GameObject shotFX =
                trans == Transmitter.Dropper ? _view.RedShotFxPrototype : _view.ShotFxPrototype;

            if (shotFX != null)
            {
                GameObject shot = GameObject.Instantiate(shotFX);

                // Placed three units from the node along the line toward the aim watcher.
                shot.transform.position = rn.transform.position -
                    (rn.transform.position - _aimWatcher.transform.position).normalized * 3;
            }
            else
            {
                Log.Warning("no fx found for hit on {0}", trans);
            }

            // Both levels lose collider, UI and pulsar and fall back to the base material.
            MakeNeuronInactive(rn.gameObject);
            DrawNeuronInactive(rn.gameObject, isChainNeuron);

            // A Chain root adds no transmitter itself; it only raises ChainActivated.
            if (!isChainNeuron)
            {
                Logic.AddTransmitter(rn.gameObject, trans);
            }
            else
            {
                _viewModel.ChainActivated.Invoke(rn.gameObject);
            }
        }

        /// <summary>
        /// Removes every entry from index 0 up to and including the first null; a list with no null
        /// is left unchanged.
        /// </summary>
        private void ClearField<T>(List<T> fields)
        {
            for (int i = 0; i < fields.Count; i++)
            {
                if (fields[i] == null)
                {
                    fields.RemoveRange(0, i + 1);
                    break;
                }
            }
        }

        /// <summary>
        /// Builds and returns one segment root for curve segmentIndex; segCount only names it.
        /// Flight, Flight2 and Cutscene segments hold a prefab and return early. WarmUp and Finish
        /// turn their neuron prefab into passive batches only. Normal and Special pick playable
        /// nodes, give them transmitters from rcfg, turn some into Chain, Grelka or Funky nodes,
        /// regroup those with low-detail twins and batch the rest. Everything is built around the
        /// origin and moved onto the curve at the end.
        /// </summary>
        private GameObject GenerateSegment(int segmentIndex, SegmentType segType, RacingConfig rcfg, int segCount = 0)
        {
            CurveData cd = _pipe.MovementData[segmentIndex];
            Vector3 pos = cd.Pos;
            Vector3 tan = cd.Tan;
            Vector3 normal = cd.Normal;
            // Segment orientation: forward along the curve tangent, up along its normal.
            var rot = Quaternion.LookRotation(tan, normal);

            // The root stays at the origin; content is built at prefab positions around the origin
            // and moved to pos and rot at the end, so FX offsets and combined meshes made in
            // between stay consistent.
            var segmentRoot = new GameObject();
            segmentRoot.name = "Segment-" + segCount + "-" + segType.ToString();
            segmentRoot.transform.position = Vector3.zero;
            segmentRoot.transform.rotation = Quaternion.identity;
            _segBatches.Add(segmentRoot);

            // Special segments take a random special config, and any field below zero there keeps
            // rcfg's value. Example: NumChains -1 keeps the blended count, NumChains 3 replaces
            // it.
            if (segType == SegmentType.Special)
            {
                var randConfig = _staticData.SpecialRacingConfigs.GetRandomItem();
                rcfg.Speed = randConfig.Speed < 0 ? rcfg.Speed : randConfig.Speed;
                rcfg.NumS = randConfig.NumS < 0 ? rcfg.NumS : randConfig.NumS;
                rcfg.NumD = randConfig.NumD < 0 ? rcfg.NumD : randConfig.NumD;
                rcfg.NumN = randConfig.NumN < 0 ? rcfg.NumN : randConfig.NumN;
                rcfg.NumDroppers = randConfig.NumDroppers < 0 ? rcfg.NumDroppers : randConfig.NumDroppers;
                rcfg.NumChains = randConfig.NumChains < 0 ? rcfg.NumChains : randConfig.NumChains;
                rcfg.NumFunky = randConfig.NumFunky < 0 ? rcfg.NumFunky : randConfig.NumFunky;
            }
            else
            {
                if (segType == SegmentType.Finish)
                {
                    if (EndTrackObject)
                    {
                        _endObject = GameObject.Instantiate(EndTrackObject);
                        _endObject.transform.rotation *= rot;
                        // The end object sits MovementHeight below the curve point along its
                        // normal; Finish segments then go on to build passive neurons.
                        _endObject.transform.position = pos + normal.normalized * (-_movementHeight);
                        _endObject.transform.parent = segmentRoot.transform;
                    }
                }
                else
                {
                    if (segType == SegmentType.Cutscene)
                    {
                        if (_pipe.CutsceneTracks != null && _pipe.CutsceneTracks.Count > 0)
                        {
                            // Uses the cutscene the TrackGenerator selected, rotated about the
                            // tangent by its selected angle, and removes the prefab's first child
                            // before placing it.
                            var cutsceneGO = GameObject.Instantiate(_pipe.CutsceneTracks[_pipe.SelectedCutscene]);
                            // first object is controller structure init 
                            GameObject.Destroy(cutsceneGO.transform.GetChild(0).transform.gameObject);
                            var rotShift = Quaternion.Euler(0, 0, _pipe.SelectedCutangle);
                            cutsceneGO.transform.localPosition = Vector3.zero;
                            cutsceneGO.transform.localRotation = rot * rotShift;
                            cutsceneGO.transform.localPosition = pos;
                            cutsceneGO.transform.parent = segmentRoot.transform;
                        }
                        // Cutscene segments return without neurons, even when no cutscene prefab
                        // exists.
                        return segmentRoot;
                    }
                    else
                    {
                        if (segType == SegmentType.Flight2)
                        {
                            if (PreSegmentCutsceneObj)
                            {
                                var flight2GO = GameObject.Instantiate(PreSegmentCutsceneObj);
                                // first object is controller structure init 
                                GameObject.Destroy(flight2GO.transform.GetChild(0).transform.gameObject);
                                flight2GO.transform.position = pos;
                                flight2GO.transform.rotation = rot;
                                flight2GO.transform.parent = segmentRoot.transform;
                            }
                            return segmentRoot;
                        }
                        else
                        {
                            // The flight environment's trigger scripts all report to
                            // OnStartFlightCollision; the segment has no neurons.
                            if (segType == SegmentType.Flight)
                            {
                                if (FlightEnv)
                                {
                                    var envGO = GameObject.Instantiate(FlightEnv);
                                    envGO.transform.position = pos;
                                    envGO.transform.rotation = rot;
                                    envGO.transform.parent = segmentRoot.transform;
                                    var colliders = envGO.GetComponentsInChildren<ColliderScript>();
                                    foreach (var col in colliders)
                                    {
                                        col.TriggerEnter.AddListener(OnStartFlightCollision);
                                    }
                                }
                                return segmentRoot;
                            }
                        }
                    }
                }
            }

            float rn = UnityEngine.Random.Range(0f, 1f);
            int nextMat = 1;
            if (rn <= 1f / 3f)
            {
                nextMat = 0;
            }
            else
            {
                if (rn >= 2f / 3f)
                {
                    nextMat = 2;
                }
            }

            if (nextMat == _prevNeuronList)
            {
                nextMat = (_prevNeuronList + (UnityEngine.Random.Range(1, 101) % 3)) % 3;
            }

            nextMat = 1;
            _prevNeuronList = nextMat;
            var modelList = NeuronList1;
            var envList = NeuronEnvList1;
            var modelListLOD = NeuronList1LOD;

            // nextMat chooses the prefab set: 0 keeps set 1, 1 takes the Special set, 2 takes set
            // 2.
            if (nextMat == 1)
            {
                modelList = NeuronListSpecial;
                envList = NeuronEnvListSpecial;
                modelListLOD = NeuronListSpecialLOD;
            }

            if (nextMat == 2)
            {
                modelList = NeuronList2;
                envList = NeuronEnvList2;
                modelListLOD = NeuronList2LOD;
            }

            // An empty model list logs an error and returns null in place of a segment root.
            if (modelList.Count == 0)
            {
                Debug.LogError("WTF ? Neuron list is emtpy !");
                return null;
            }

            int ri = 0;
            // Only the first prefab of the chosen list is used; its root Pulsar is the parent that
            // node pulsars are initialised from.
            GameObject neurons = GameObject.Instantiate(modelList[ri]);
            neurons.name = modelList[ri].name + "__" + _neuronsCount++;
            neurons.transform.position = Vector3.zero;
            neurons.transform.parent = segmentRoot.transform;
            var firstPulsar = neurons.GetComponent<Pulsar>();
            GameObject LODs = null;
            // The low-detail copy sits at the origin beside the full one; CreateLODObject and
            // BatchByDistance pair children across the two by identical names.
            if (modelListLOD != null && ri < modelListLOD.Count)
            {
                LODs = GameObject.Instantiate(modelListLOD[ri]);
                LODs.name = modelListLOD[ri].name + "__" + _neuronsCount++;
                LODs.transform.position = Vector3.zero;
                LODs.transform.parent = segmentRoot.transform;
            }

            GameObject env = null;
            // Only the first environment prefab is used; it is placed and, outside the Special
            // set, randomly turned at the end.
            if (ENVEnabled && envList != null && envList.Count != 0)
            {
                var envPrefab = envList[0];
                env = GameObject.Instantiate(envPrefab);
                env.name = envPrefab.name + "__" + _neuronsCount++;
                env.transform.position = Vector3.zero;
                env.transform.parent = segmentRoot.transform;
            }

            List<Transform> passiveNodes = new List<Transform>();
            // WarmUp and Finish segments hold no targets: every neuron child goes straight to the
            // passive batch.
            if (segType == SegmentType.WarmUp || segType == SegmentType.Finish)
            {
                for (int i = 0; i < neurons.transform.childCount; i++)
                {
                    passiveNodes.Add(neurons.transform.GetChild(i));
                }

                ReduceNeuronList(passiveNodes, PassiveNeuronsPercentage);
                if (passiveNodes.Count > 0)
                {
                    // Batched with the LOD instance so each batch gets a low-detail twin; neurons
                    // is then destroyed because its children have been merged, but it is kept when
                    // no passive node remains.
                    var batched = BatchByDistance(passiveNodes, "NonPlayableBatch", null, pos, rot, LODs);
                    batched.transform.parent = segmentRoot.transform;
                    if (_LODMaster)
                    {
                        _LODMaster.LODObjects.Add(batched);
                    }
                    GameObject.Destroy(neurons);
                }
            }
            else
            {
                // playableNodes can host a chain neighbour; spawnableNodes are the ones still free
                // to receive a transmitter.
                List<Transform> playableNodes = new List<Transform>();
                List<Transform> spawnableNodes = new List<Transform>();

                for (int i = 0; i < neurons.transform.childCount; i++)
                {
                    var child = neurons.transform.GetChild(i);

                    // Light and reflection probes are turned off on every neuron child, as on
                    // every batch and twin renderer.
                    var meshRenderer = child.GetComponent<MeshRenderer>();
                    if (meshRenderer)
                    {
                        meshRenderer.useLightProbes = false;
                        meshRenderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
                    }

                    if (child.name.Contains("_active"))
                    {
                        char[] delimiters = new char[] { '_' };
                        // A name like "n_active_x" splits into three parts and is eligible;
                        // "n_active" splits into two and joins no list.
                        var splits = child.name.Split(delimiters);
                        var hasTransmitter = splits.Length > 2;

                        if (hasTransmitter)
                        {
                            // About 30% of eligible nodes stay passive; the rest become playable
                            // and can receive a transmitter.
                            if (UnityEngine.Random.value < 0.3f)
                            {
                                passiveNodes.Add(child);
                            }
                            else
                            {
                                playableNodes.Add(child);
                                spawnableNodes.Add(child);
                            }
                        }
                    }
                    else
                    {
                        // Children without "_active" in the name are always passive.
                        passiveNodes.Add(child);
                    }
                }

                if (!DisableNeuronGeneration)
                {
                    List<Transform> createdNodes = new List<Transform>();

                    // Config counts are floats rounded to whole nodes, e.g. NumS 3.6 gives 4.
                    var numTransmitters = new Dictionary<Transmitter, int>
                    {
                        { Transmitter.Serotonin, Mathf.RoundToInt(rcfg.NumS) },
                        { Transmitter.Dopamine, Mathf.RoundToInt(rcfg.NumD) },
                        { Transmitter.Noradrenaline, Mathf.RoundToInt(rcfg.NumN) },
                        { Transmitter.Dropper, Mathf.RoundToInt(rcfg.NumDroppers) }
                    };

                    foreach (var pair in numTransmitters)
                    {
                        for (int i = 0; i < pair.Value; ++i)
                        {
                            // Once every spawnable node is used, the rest of this count is
                            // dropped, and later transmitters stop at once too.
                            if (spawnableNodes.Count <= 0)
                            {
                                break;
                            }

                            var rand = UnityEngine.Random.Range(0, spawnableNodes.Count);
                            var node = spawnableNodes[rand];
                            var racingNode = Scene.GetOrCreate<RacingNode>(node.gameObject);
                            racingNode.Transmitter = pair.Key;
                            racingNode.TransmitterColor = _view.GetTransmitterColor(pair.Key);
                            createdNodes.Add(node);
                            // Removing the picked node keeps it from receiving a second
                            // transmitter.
                            spawnableNodes.RemoveAt(rand);
                            // Node pulsars are initialised from the prefab root's pulsar when the
                            // prefab has one.
                            if (firstPulsar)
                            {
                                var childPulsar = Scene.GetOrCreate<Pulsar>(node.gameObject);
                                childPulsar.Init(firstPulsar);
                            }
                        }
                    }

                    List<Transform> proximityNodes = new List<Transform>();
                    // Dropper nodes never become chain roots; the rest are visited in random
                    // order.
                    var chainIndices = GetShuffledList(createdNodes, Transmitter.Dropper);
                    // At most NumChains roots are tried, rounded and capped by the candidates.
                    var chainCount = Mathf.Min(Mathf.RoundToInt(rcfg.NumChains), chainIndices.Count);
                    var ii = 0;
                    var count = chainIndices.Count;
                    for (int i = 0; i < chainCount; ++i)
                    {
                        if (i >= count)
                        {
                            break;
                        }
                        var randIndex = chainIndices[i];
                        var root = createdNodes[randIndex];
                        var racingNode = root.GetComponent<RacingNode>();
                        // A skipped index still uses up one of the chainCount attempts, so fewer
                        // chains than NumChains can result.
                        if (racingNode.Type != RacingNode.SpecialType.Simple)
                        {
                            continue;
                        }

                        float r2 = ChainRadius * ChainRadius;

                        // A fresh random order of playable nodes for each root, so neighbours are
                        // not chosen by position in the prefab.
                        var proxIndices = GetShuffledList(0, playableNodes.Count);

                        // One pass: the first free node within ChainRadius becomes the neighbour;
                        // a root with none stays a simple node.
                        if (racingNode.ProximityNeurons.Count == 0)
                        {
                            for (ii = 0; ii < playableNodes.Count; ++ii)
                            {
                                var other = playableNodes[proxIndices[ii]];
                                // A playable node that already has a RacingNode carries a
                                // transmitter or is an earlier neighbour, so it is never picked.
                                if (other.GetComponent<RacingNode>())
                                {
                                    continue;
                                }
                                var diff = other.position - root.position;
                                // Squared distance below ChainRadius squared: with 60, a node 50
                                // units away (2500 < 3600) qualifies and one 70 away (4900) does
                                // not.
                                if (Vector3.Dot(diff, diff) < r2)
                                {
                                    var otherNode = Scene.GetOrCreate<RacingNode>(other.gameObject);
                                    // The neighbour inherits the root's transmitter and leaves
                                    // both spawnable and passive lists, so it is neither batched
                                    // nor given another transmitter.
                                    otherNode.Transmitter = racingNode.Transmitter;
                                    // Only the name is stored here; after CreateLODObject regroups
                                    // the nodes, it is resolved to the neighbour's LOD group.
                                    racingNode.ProximityNeurons.Add(other.gameObject.name);
                                    proximityNodes.Add(other.transform);
                                    spawnableNodes.Remove(other.transform);
                                    passiveNodes.Remove(other.transform);
                                    if (firstPulsar)
                                    {
                                        var childPulsar = Scene.GetOrCreate<Pulsar>(other.gameObject);
                                        childPulsar.StoreParent(firstPulsar);
                                    }
                                    break;
                                }
                            }
                        }

                        if (racingNode.ProximityNeurons.Count == 0)
                        {
                            continue;
                        }

                        // Only a root that found a neighbour becomes a Chain.
                        racingNode.Type = RacingNode.SpecialType.Chain;
                    }
                    //create grelkas
                    var grellkaIndices = GetShuffledList(0, createdNodes.Count);
                    int g = 0;
                    // At most NumGrelkas Grelkas, rounded and capped by the created-node count.
                    var gc = Mathf.Min(Mathf.RoundToInt(rcfg.NumGrelkas), grellkaIndices.Count);
                    if (gc > 0)
                    {
                        count = grellkaIndices.Count;
                        // Walks the shuffled order, skipping non-Simple nodes such as chain roots,
                        // until gc Grelkas are made or the list ends.
                        for (int i = 0; i < createdNodes.Count; ++i)
                        {
                            if (i >= count)
                            {
                                break;
                            }
                            var randIndex = grellkaIndices[i];
                            var root = createdNodes[randIndex];
                            var racingNode = root.GetComponent<RacingNode>();
                            if (racingNode.Type != RacingNode.SpecialType.Simple)
                            {
                                continue;
                            }

                            racingNode.Type = RacingNode.SpecialType.Grelka;

                            if (++g >= gc)
                            {
                                break;
                            }
                        }
                    }
                    //funky :) 
                    int f = 0;
                    var colors = _view.ColorsConfig;
                    // Funky reuses the Grelka order from its start, so nodes just made Grelka or
                    // Chain are skipped and the next Simple ones in that order become Funky.
                    var fc = Mathf.Min(Mathf.RoundToInt(rcfg.NumFunky), grellkaIndices.Count);
                    if (fc > 0)
                    {
                        count = grellkaIndices.Count;
                        for (int i = 0; i < createdNodes.Count; ++i)
                        {
                            if (i >= count)
                            {
                                break;
                            }
                            var randIndex = grellkaIndices[i];
                            var root = createdNodes[randIndex];
                            var racingNode = root.GetComponent<RacingNode>();
                            if (racingNode.Type != RacingNode.SpecialType.Simple)
                            {
                                continue;
                            }

                            racingNode.Type = RacingNode.SpecialType.Funky;
                            var funk = root.gameObject.AddComponent<FunkyController>();
                            funk.FlashingSpeed = FunkyFlashingSpeed;

                            // Random starting phase between 0 and 2π, so Funky nodes don't flash
                            // in step.
                            funk.Timer = UnityEngine.Random.Range(0f, 6.2831855f);
                            int numColors = colors.TransmitterColors.Count;
                            int rCol = UnityEngine.Random.Range(0, numColors);
                            // The controller gets every transmitter color, rotated to start at a
                            // random one: with 4 colors and rCol 2 the order is 2, 3, 0, 1.
                            for (int c = 0; c < numColors; ++c)
                            {
                                funk.Transmitters.Add(colors.TransmitterColors[(rCol + c) % numColors]);
                            }

                            if (++f >= fc)
                            {
                                break;
                            }
                        }
                    }

                    // Chain neighbours join the created nodes so they also get LOD groups and
                    // target components.
                    createdNodes.AddRange(proximityNodes);
                    // Regroups every created node with its low-detail twin and, with activeLODs,
                    // makes both levels targets through MakeNeuronActive.
                    var LODparent = CreateLODObject(neurons.name, createdNodes, LODs, segmentRoot, null, true);
                    if (_LODMaster)
                    {
                        _LODMaster.LODObjects.Add(LODparent);
                    }

                    if (GrelkaNeuronFX)
                    {
                        for (int q = 0; q < LODparent.transform.childCount; ++q)
                        {
                            var neuronRoot = LODparent.transform.GetChild(q);
                            // Groups with two or more children are node pairs; only child 0 is
                            // checked for the Grelka type, which its twin copied.
                            if (neuronRoot.childCount > 1)
                            {
                                var grelka1 = neuronRoot.GetChild(0);
                                var grelka2 = neuronRoot.GetChild(1);
                                var grellkaNode1 = grelka1.GetComponent<RacingNode>();
                                var grellkaNode2 = grelka2.GetComponent<RacingNode>();
                                if (grellkaNode1 && grellkaNode1.Type == RacingNode.SpecialType.Grelka)
                                {
                                    var fxGO = GameObject.Instantiate(GrelkaNeuronFX);
                                    var psys = fxGO.GetComponent<ParticleSystem>();
                                    if (psys)
                                    {
                                        var shape = psys.shape;
                                        shape.radius = grellkaNode1.GetRadius() * GrelkaNeuronFXScale;
                                    }

                                    fxGO.name = neuronRoot.name + "_FX";
                                    fxGO.transform.parent = neuronRoot;
                                    // Local position equals the node's world position here because
                                    // the LOD parent and its groups still sit at the origin
                                    // unrotated; the final move of neurons carries the FX along.
                                    fxGO.transform.localPosition = grelka1.transform.position;
                                    fxGO.transform.localRotation = grelka1.transform.rotation;

                                    // Registered on both levels so MakeNeuronActive shows it and
                                    // ChangeNeuronSharedObjectsActivity hides it, as after a
                                    // Grelka's first completion.
                                    grellkaNode1.SharedObjects.Add(fxGO);
                                    grellkaNode2.SharedObjects.Add(fxGO);
                                }
                            }
                        }
                    }

                    // Chain roots are groups with exactly two children whose full-detail node
                    // still lists a neighbour name.
                    List<Transform> chainNeurons = new List<Transform>();
                    for (int i = 0; i < LODparent.transform.childCount; ++i)
                    {
                        var neuronRoot = LODparent.transform.GetChild(i);
                        if (neuronRoot.childCount != 2)
                        {
                            continue;
                        }
                        var firstChild = neuronRoot.GetChild(0);
                        var firstNode = firstChild.GetComponent<RacingNode>();
                        if (firstNode && firstNode.ProximityNeurons.Count != 0)
                        {
                            chainNeurons.Add(neuronRoot);
                        }
                    }

                    foreach (var root in chainNeurons)
                    {
                        var first = root.transform.GetChild(0);
                        var firstNode = first.GetComponent<RacingNode>();
                        var firstName = firstNode.ProximityNeurons[0];
                        var second = root.transform.GetChild(1);
                        var secondNode = second.GetComponent<RacingNode>();
                        var secondName = secondNode.ProximityNeurons[0];

                        for (int i = 0; i < LODparent.transform.childCount; ++i)
                        {
                            var other = LODparent.transform.GetChild(i);
                            var otherChild = other.GetChild(0);
                            // Finds the neighbour's group by the recorded name, comparing against
                            // each group's full-detail child.
                            if (otherChild.name.Contains(firstName))
                            {
                                root.name += "_CHAIN";

                                // The name is replaced by a reference to the neighbour's group,
                                // which TriggerChainReaction later reads as ProximityObjects[0].
                                firstNode.ProximityNeurons.Clear();
                                secondNode.ProximityNeurons.Clear();
                                firstNode.ProximityObjects.Add(other.gameObject);
                                secondNode.ProximityObjects.Add(other.gameObject);
                                // The neighbour starts as a non-target with the base look;
                                // OnChainReactionCompleted makes it a target when the chain shot
                                // arrives.
                                MakeNeuronInactive(otherChild.gameObject);
                                DrawNeuronInactive(otherChild.gameObject, true);
                                if (ChainNeuronFX)
                                {
                                    var chainGO = GameObject.Instantiate(ChainNeuronFX);
                                    var psys = chainGO.GetComponent<ParticleSystem>();
                                    if (psys)
                                    {
                                        var shape = psys.shape;
                                        shape.radius = firstNode.GetRadius() * ChainNeuronFXScale;
                                        // The chain FX is tinted with the root's transmitter color
                                        // and sized from its radius.
                                        psys.startColor = firstNode.TransmitterColor;
                                    }

                                    chainGO.name = root.name + "_FX";
                                    chainGO.transform.parent = root;
                                    chainGO.transform.localPosition = first.transform.position;
                                    chainGO.transform.localRotation = first.transform.rotation;
                                    firstNode.SharedObjects.Add(chainGO);
                                    secondNode.SharedObjects.Add(chainGO);
                                }
                                break;
                            }
                        }
                    }

                    // The original neuron instance goes, and neurons now refers to the LOD parent,
                    // so the final placement moves the regrouped nodes.
                    Destroy(neurons);
                    neurons = LODparent;

                }

                if (PassiveMaterials.Count > 0)
                {
                    var pc = Mathf.Min(passiveNodes.Count, NumPassiveNeurons);
                    // Integer share per material: 20 passive nodes and 3 materials give 6 each,
                    // leaving 2 for the final passive batch.
                    var pa = pc / PassiveMaterials.Count;
                    foreach (var mat in PassiveMaterials)
                    {
                        if (PassivePulsar)
                        {
                            var pmname = mat.name + "Pulsar";
                            // Looked up by name across the scene, so one pulsar per passive
                            // material is created and later segments reuse it.
                            var go = GameObject.Find(pmname);
                            if (go == null)
                            {
                                go = GameObject.Instantiate(PassivePulsar);
                                go.name = pmname;
                                var pulsar = go.GetComponent<Pulsar>();
                                pulsar.Init(null);
                                pulsar.AddMaterial(mat);
                            }
                        }
                        else
                        {
                            Debug.LogWarning("(?) NO PassivePulsar object assigned in __map__. Passive pulsars won't animate.");
                        }
                        // pick random for next batch
                        var NonFlashingNodes = new List<Transform>();
                        // Each pick is removed from passiveNodes, so no node lands in two batches.
                        for (int i = 0; i < pa; ++i)
                        {
                            var randomIndex = UnityEngine.Random.Range(0, passiveNodes.Count);

                            NonFlashingNodes.Add(passiveNodes[randomIndex]);
                            passiveNodes.RemoveAt(randomIndex);
                        }

                        // Batched with the material forced to mat and no low-detail twin.
                        if (LODPassiveBatch && NonFlashingNodes.Count > 0)
                        {
                            var staticBatch = BatchByDistance(NonFlashingNodes, mat.name + "Batch", mat, pos, rot, null);
                            staticBatch.transform.parent = segmentRoot.transform;
                        }
                    }
                }

                // Playable nodes that got no transmitter become passive geometry too.
                passiveNodes.AddRange(spawnableNodes);
                ReduceNeuronList(passiveNodes, PassiveNeuronsPercentage);
                if (passiveNodes.Count > 0)
                {
                    var staticBatch = BatchByDistance(passiveNodes, "PassiveBatch", null, pos, rot, LODs);
                    staticBatch.transform.parent = segmentRoot.transform;
                    if (_LODMaster)
                    {
                        _LODMaster.LODObjects.Add(staticBatch);
                    }
                }
            }

            // Removes what is left of the low-detail instance; paired children were already moved
            // into LOD groups or queued for destruction by BatchByDistance.
            GameObject.Destroy(LODs);

            // Everything built around the origin is moved onto the curve in one step.
            neurons.transform.position = pos;
            neurons.transform.rotation = rot;

            if (env)
            {
                env.transform.position = pos;
                env.transform.rotation = rot;
                if (envList != NeuronEnvListSpecial)
                {
                    // Integer Range(0, 5) gives 0 to 4, so the environment turns by 0, 90, 180,
                    // 270 or 360 degrees about its forward axis.
                    env.transform.rotation *= Quaternion.Euler(0, 0, (90 * UnityEngine.Random.Range(0, 5)));
                    // Half the time it is also flipped 180 degrees about x and shifted one segment
                    // length opposite its new forward, which is along the original forward.
                    if (UnityEngine.Random.Range(0, 1f) > 0.5f)
                    {
                        env.transform.rotation *= Quaternion.Euler(180, 0, 0);
                        env.transform.position -= env.transform.forward * _segmentLength;
                    }
                }
            }

            return segmentRoot;
        }

        /// <summary>
        /// Thins list to about percent of its size, spread evenly over its order by distance from
        /// the origin; percent of 1 or more does nothing. Example: 10 nodes at 0.5 give stride 0.5,
        /// marking indices 2, 4, 6 and 8, so 6 of 10 remain.
        /// </summary>
        private void ReduceNeuronList(List<Transform> list, float percent)
        {
            if (percent < 1)
            {
                list.Sort((a, b) =>
                    {
                        var ma = Vector3.Dot(a.position, a.position);
                        var mb = Vector3.Dot(b.position, b.position);
                        return ma < mb ? -1 : 1;
                    });

                int strideCount = (int)(list.Count * percent);
                int reduceBy = list.Count - strideCount;
                float stride = (float)reduceBy / (float)list.Count;
                float strideStep = 0;
                for (int i = 0; i < list.Count; i++)
                {
                    float cc = i * stride;
                    if (cc >= strideStep + 1)
                    {
                        list[i] = null;
                        strideStep += 1;
                    }
                }

                reduceBy = list.Count;
                // Marked entries are removed after the loop so indices stay stable while marking.
                list.RemoveAll(item => item == null);
            }
        }

        /// <summary>
        /// Builds one LOD-layer group per object that has a same-named child in lowObjs, both under
        /// a new parent attached to parent; objects without a twin stay where they were. The twin
        /// is matched to the object's material, renamed and hidden, and with activeLODs it copies
        /// the node data, Funky settings and pulsar and becomes a target together with the object.
        /// </summary>
        private GameObject CreateLODObject(string name, List<Transform> objs, GameObject lowObjs, GameObject parent, Material mat, bool activeLODs)
        {
            GameObject LODparent = new GameObject();
            LODparent.name = activeLODs ? name + "LOD_A" : "LOD";
            LODparent.transform.parent = parent.transform;
            for (int i = 0; i < objs.Count; ++i)
            {
                var obj = objs[i];
                for (int j = 0; j < lowObjs.transform.childCount; ++j)
                {
                    var lod_obj = lowObjs.transform.GetChild(j);
                    if (lod_obj.name == obj.name)
                    {
                        // Named with the 1-based index of obj and tagged with _LODLayer so the
                        // node methods accept it.
                        GameObject lod_par = new GameObject();
                        lod_par.name = "LODGroup" + (i + 1);
                        lod_par.transform.parent = LODparent.transform;
                        lod_par.layer = _LODLayer;

                        // Reparenting in this order puts obj at child index 0 and the twin at 1,
                        // the order the node methods and the Chain and Grelka checks rely on.
                        obj.parent = lod_par.transform;
                        lod_obj.parent = lod_par.transform;

                        // With mat, both renderers get mat; otherwise the twin takes obj's shared
                        // material.
                        if (mat)
                        {
                            obj.GetComponent<MeshRenderer>().material = mat;
                            var mr2 = lod_obj.GetComponent<MeshRenderer>();
                            mr2.material = mat;
                            mr2.useLightProbes = false;
                            mr2.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
                        }
                        else
                        {
                            var mr2 = lod_obj.GetComponent<MeshRenderer>();
                            mr2.sharedMaterial = obj.GetComponent<MeshRenderer>().sharedMaterial;
                            mr2.useLightProbes = false;
                            mr2.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
                        }

                        lod_obj.name += "LOD";
                        lod_obj.gameObject.SetActive(false);
                        if (activeLODs)
                        {
                            var neuron = obj.GetComponent<RacingNode>();
                            var funk = obj.GetComponent<FunkyController>();
                            if (funk)
                            {
                                var funk2 = Scene.GetOrCreate<FunkyController>(lod_obj.gameObject);
                                funk2.FlashingSpeed = funk.FlashingSpeed;
                                funk2.Timer = funk.Timer;
                                funk2.Transmitters = funk.Transmitters;
                                funk2.Holding = funk.Holding;
                            }

                            var lodNeuron = Scene.GetOrCreate<RacingNode>(lod_obj.gameObject);
                            lodNeuron.Transmitter = neuron.Transmitter;
                            lodNeuron.Type = neuron.Type;
                            lodNeuron.ProximityNeurons = neuron.ProximityNeurons;
                            var pulsar2 = Scene.GetOrCreate<Pulsar>(lod_obj.gameObject);
                            pulsar2.Init(obj.GetComponent<Pulsar>());
                            // Called on the twin, but MakeNeuronActive works on the twin's parent
                            // group, so both levels become targets here.
                            MakeNeuronActive(lod_obj.gameObject, neuron.Transmitter);
                        }

                        break;
                    }
                }
            }

            return LODparent;
        }

        /// <summary>
        /// Merges the meshes of objs, ordered by distance from the origin, into combined meshes
        /// under a new parent, starting a new one when the running triangle-index total would pass
        /// 65535. With LODS, each batch also gets a combined low-detail mesh, both in one LOD-layer
        /// group. Source objects and matched twins are destroyed. objs must be non-empty and is
        /// changed in place; every caller checks its count first.
        /// </summary>
        private GameObject BatchByDistance(List<Transform> objs, string namePre, Material matOverride, Vector3 pos, Quaternion rot, GameObject LODS)
        {
            objs.Sort((a, b) =>
                {
                    var ma = Vector3.Dot(a.position, a.position);
                    var mb = Vector3.Dot(b.position, b.position);
                    return ma < mb ? -1 : 1;
                });

            var parent = new GameObject();
            parent.name = namePre + "Parent";
            var objsInBatch = new List<MeshFilter>();
            var LODSInBatch = LODS ? new List<MeshFilter>() : null;
            int vertices = 0;
            var localIndex = 1;
            // The first object is appended again: reaching that last index forces the final batch
            // to be combined, and the copy itself is only queued afterwards and never combined.
            objs.Add(objs[0]);
            for (int i = 0; i < objs.Count; ++i)
            {
                var obj = objs[i];
                var meshFilter = obj.GetComponent<MeshFilter>();
                if (meshFilter)
                {
                    // Counts triangle indices, three per triangle, not vertices.
                    vertices += meshFilter.sharedMesh.triangles.Length;
                    // A flush combines the objects queued before this one; the current object
                    // opens the next batch.
                    if (vertices > 65535 || i == objs.Count - 1)
                    {
                        GameObject LODparent = parent;
                        GameObject LODBatch = null;
                        if (LODS)
                        {
                            LODBatch = new GameObject();
                            LODBatch.name = namePre + localIndex + "LOD";
                            LODBatch.transform.position = Vector3.zero;
                            LODBatch.transform.rotation = Quaternion.identity;
                            LODBatch.transform.localScale = Vector3.one;

                            LODparent = new GameObject();
                            LODparent.name = "LODGroup" + localIndex;
                            LODparent.transform.parent = parent.transform;
                            LODparent.gameObject.layer = _LODLayer;
                        }

                        GameObject batched = new GameObject();
                        batched.name = namePre + localIndex;
                        batched.transform.position = Vector3.zero;
                        batched.transform.rotation = Quaternion.identity;
                        batched.transform.localScale = Vector3.one;
                        // The material comes from objs[i], the object that triggered the flush,
                        // unless matOverride is given.
                        var mat1 = objs[i].GetComponent<MeshRenderer>().sharedMaterial;
                        var mesh1 = new Mesh();
                        mesh1.name = namePre + "Mesh_" + localIndex;
                        Mesh mesh2 = null;
                        if (LODS)
                        {
                            mesh2 = new Mesh();
                            mesh2.name = namePre + "Mesh" + localIndex + "LOD";
                        }
                        localIndex++;

                        CombineInstance[] inst = new CombineInstance[objsInBatch.Count];
                        CombineInstance[] inst2 = LODS ? new CombineInstance[LODSInBatch.Count] : null;
                        for (int x = 0; x < objsInBatch.Count; ++x)
                        {
                            inst[x].mesh = objsInBatch[x].sharedMesh;
                            // localToWorldMatrix bakes each object's world placement into the
                            // vertices; batched sits at the origin with identity rotation, so the
                            // geometry keeps its place until the parent is moved.
                            inst[x].transform = objsInBatch[x].transform.localToWorldMatrix;
                            if (LODS)
                            {
                                inst2[x].mesh = LODSInBatch[x].sharedMesh;
                                inst2[x].transform = LODSInBatch[x].transform.localToWorldMatrix;
                            }
                        }

                        mesh1.CombineMeshes(inst);
                        batched.AddComponent<MeshFilter>().mesh = mesh1;

                        var renderer1 = batched.AddComponent<MeshRenderer>();
                        renderer1.material = matOverride ? matOverride : mat1;
                        renderer1.useLightProbes = false;
                        renderer1.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
                        batched.transform.parent = LODparent.transform;

                        objsInBatch.Clear();

                        if (LODS)
                        {
                            mesh2.CombineMeshes(inst2);
                            LODBatch.AddComponent<MeshFilter>().mesh = mesh2;

                            var renderer2 = LODBatch.AddComponent<MeshRenderer>();
                            renderer2.material = matOverride ? matOverride : mat1;
                            renderer2.useLightProbes = false;
                            renderer2.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
                            LODBatch.transform.parent = LODparent.transform;

                            LODSInBatch.Clear();
                        }

                        // The new total starts with the current object, which is queued next.
                        vertices = meshFilter.sharedMesh.triangles.Length;
                    }

                    objsInBatch.Add(meshFilter);
                    if (LODS)
                    {
                        // Pairs the object with its low-detail twin by exact name; a missing twin
                        // is logged.
                        var prevCnt = LODSInBatch.Count;
                        for (int j = 0; j < LODS.transform.childCount; ++j)
                        {
                            var lod_obj = LODS.transform.GetChild(j);
                            if (lod_obj.name == obj.name)
                            {
                                LODSInBatch.Add(lod_obj.GetComponent<MeshFilter>());
                                GameObject.Destroy(lod_obj.gameObject);
                                break;
                            }
                        }

                        if (LODSInBatch.Count == prevCnt)
                        {
                            Debug.LogError("!! Failed to locate LOD object: " + obj.name + " in " + LODS.name);
                        }
                    }
                    // Object.Destroy takes effect at the end of the frame, so queued meshes and
                    // transforms stay readable when a later flush combines them.
                    GameObject.Destroy(meshFilter.gameObject);
                }
            }

            // Batches built around the origin are moved onto the curve together.
            parent.transform.position = pos;
            parent.transform.rotation = rot;

            return parent;
        }

        /// <summary>
        /// Logs when the player is the object passed, and reports an error when the emotion list is
        /// missing or does not hold exactly two entries.
        /// </summary>
        private void OnSegmentFinished(GameObject go)
        {
            if (go == _player.gameObject)
            {
                if (_emotions != null && _emotions.Count == 2)
                {
                }
                else
                {
                    Debug.LogError("Insufficient emotions");
                }

                Log.Debug("finished segment via endseg collision");
            }
        }

        public void CleanupRacingScene()
        {
        }

        /// <summary>
        /// When frame-rate tracking is on and a drop was recorded, shows the lowest rate with the
        /// names of that segment's first two children in yellow at half size and turns tracking
        /// off; then raises TrackFinishedEvent.
        /// </summary>
        private void OnRacingFinished()
        {
            var fpsInfo = _player.GetComponent<ShowFPS>();
            if (fpsInfo && fpsInfo._enabled && _FPSDict.Count > 0)
            {
                // Any recorded rate below 1000 can win; on ties the first one found stays.
                float minfFPS = 1000;
                GameObject minSegment = null;
                foreach (var rec in _FPSDict)
                {
                    if (rec.Value < minfFPS)
                    {
                        minSegment = rec.Key;
                        minfFPS = rec.Value;
                    }
                }

                if (minSegment)
                {
                    Transform firstChild = null;
                    Transform secondChild = null;
                    if (minSegment.transform.childCount > 0)
                    {
                        firstChild = minSegment.transform.GetChild(0);
                    }
                    if (minSegment.transform.childCount > 1)
                    {
                        secondChild = minSegment.transform.GetChild(1);
                    }

                    if (firstChild && secondChild)
                    {
                        fpsInfo.FPS.text = minfFPS.ToString("0.0") + " (" + firstChild.name + "/" + secondChild.name + ")";
                        fpsInfo.FPS.color = Color.yellow;
                        fpsInfo.FPS.fontSize /= 2;
                        fpsInfo._enabled = false;
                    }
                }
            }

            CleanupRacingScene();
            TrackFinishedEvent.Invoke();
        }

        /// <summary>
        /// Moves go along the curve pair segment to segment + 1 by one frame of movement, crossing
        /// into later curves when the fraction reaches 1, and reports progress and segment signals.
        /// w is the distance from curve a divided by the a-to-b distance. Past the last curve it
        /// finishes the track and leaves go unmoved.
        /// </summary>
        private void AdvanceObjectOnPipe(GameObject go, ref int segment)
        {
            var pos = go.transform.position;
            var a = _pipe.MovementData[segment];
            var b = _pipe.MovementData[segment + 1];
            float distance = (b.Pos - a.Pos).magnitude;
            float relativeDist = (pos - a.Pos).magnitude;
            // Converts one segment length into a fraction of this curve pair: SegmentLength 100
            // and distance 20 give liftw 5.
            float liftw = _pipe.SegmentLength / distance;
            float w = relativeDist / distance;
            // With liftw 5, Speed 0.5, a.Speed 1 and deltaTime 0.02, w rises by 0.05, one world
            // unit on a 20-unit pair.
            w += Time.deltaTime * liftw * Speed * a.Speed;

            if (w >= 1)
            {
                int startSeg = segment;
                // Whole curves passed are skipped: on curve 7 with w 2.4 the player moves to curve
                // 9, and the pairs 7 to 8 and 8 to 9 are checked for segment ends.
                segment += (int)(w);

                for (int i = startSeg; i < segment; ++i)
                {
                    var o = _pipe.MovementData[i];
                    var n = _pipe.MovementData[i + 1];

                    // skip turns
                    if (o.Type == CurveType.Turn)
                        continue;

                    // Entering Flight2 snaps the player to its first curve with w 0, whatever the
                    // overshoot; later pairs in this step are not checked.
                    if (o.Type == CurveType.Flight && n.Type == CurveType.Flight2)
                    {
                        w = 0;
                        segment = i + 1;
                        OnAdvanceSegmentFinished(o.Type, n.Type);
                        break;
                    }

                    // Each Straight-to-Straight step and each change of curve type ends a segment,
                    // so a run of identical Flight, Flight2 or Cutscene curves counts once,
                    // matching Generate's one segment per run.
                    if (o.Type == CurveType.Straight && n.Type == CurveType.Straight)
                    {
                        OnAdvanceSegmentFinished(o.Type, n.Type);
                    }
                    else if (o.Type != n.Type)
                    {
                        OnAdvanceSegmentFinished(o.Type, n.Type);
                    }
                }

                if (segment < _pipe.MovementData.Count - 1)
                {
                    a = _pipe.MovementData[segment];
                    b = _pipe.MovementData[segment + 1];

                    // Keeps the fraction past the whole curves: w 1.3 leaves 0.3, divided by liftw
                    // when moving from a straight into a curved pair, e.g. 0.15 with liftw 2.
                    float decw = w - Mathf.Floor(w);

                    if (!a.Curved && b.Curved)
                    {
                        decw = decw / liftw;
                    }

                    w = decw;
                }
                else
                {
                    // Running out of curve pairs ends the race without moving go this frame.
                    OnAdvanceTrackFinished();
                    return;
                }
            }

            // Interpolates the curves' Length values by w and divides by GetTrackLength().
            float progress = a.Length + (b.Length - a.Length) * w;
            Logic.UpdateProgressModel(progress / _pipe.GetTrackLength());

            var npos = Vector3.Lerp(a.Pos, b.Pos, w);
            var normal = Vector3.Lerp(a.Normal, b.Normal, w).normalized;
            var tan = Vector3.Lerp(a.Tan, b.Tan, w).normalized;

            // On flight curves w is remapped into the curves' own W range before being sent on;
            // Straight curves signal only once w reaches LoadNeuronsPercentage.
            if (a.IsFlight())
            {
                w = a.W + ((b.W - a.W) * Mathf.Clamp01(w));
                OnAdvanceSignalReached(a.Type, w);
            }
            else if (a.Type == CurveType.Straight && w >= LoadNeuronsPercentage)
            {
                OnAdvanceSignalReached(a.Type, w);
            }

            go.transform.localPosition = npos;
            go.transform.rotation = Quaternion.LookRotation(tan, normal);
        }

        /// <summary>
        /// Stops Update's movement before the finish handlers run, then reports full progress.
        /// </summary>
        private void OnAdvanceTrackFinished()
        {
            _racingStarted = false;
            OnRacingFinished();
            Logic.UpdateProgressModel(1);
        }

        /// <summary>
        /// _segmentsPassed indexes SegmentList. Only Straight segments count as playable; progress
        /// is reported once a frame by AdvanceObjectOnPipe, from the track length.
        /// </summary>
        private void OnAdvanceSegmentFinished(CurveType curType, CurveType nextType)
        {
            // Entry 0 is the first segment, so the first finished segment makes entry 1 current.
            _segmentsPassed++;

            _currentSegment = SegmentList[_segmentsPassed];
            _viewModel.NewRacingSegmentStarted.Invoke();

            if (curType == CurveType.Straight)
            {
                _playableSegmentsPassed++;
            }

            if (curType == CurveType.Straight && nextType == CurveType.Cutscene)
            {
                _viewModel.CutsceneSegmentStarted.Invoke();
            }

            if (curType == CurveType.Cutscene && nextType == CurveType.Straight)
            {
                _viewModel.CutsceneSegmentFinished.Invoke();
            }
        }

        /// <summary>
        /// Keeps at most a few SegmentList entries visible around the player: once w passes the
        /// threshold for the curve type, the current and next entries are shown and later ones
        /// hidden. Flight curves never change visibility here.
        /// </summary>
        private void OnAdvanceSignalReached(CurveType type, float w)
        {
            if (type == CurveType.Flight)
                return;

            if (type == CurveType.Straight && w < LoadNeuronsPercentage)
                return;

            if (type == CurveType.Cutscene && w < LoadNeuronsPercentageCutscene)
                return;

            if (type == CurveType.Flight2 && w < LoadNeuronsPercentageCutscene)
                return;

            //deactivate previously passed track and activate next one
            if (type == CurveType.Cutscene)
            {
                // When the entry after the current one is still hidden, the current and next are
                // shown and all later ones hidden; the activeSelf check makes this run once per
                // segment.
                int inactivateIndex = _segmentsPassed + 1;
                if (inactivateIndex < SegmentList.Count && !SegmentList[inactivateIndex].activeSelf)
                {
                    SegmentList[_segmentsPassed].SetActive(true);

                    if (!SegmentList[_segmentsPassed].name.Contains(SegmentType.Finish.ToString()))
                    {
                        // Trims _cachedMats through ClearField unless the current entry is the
                        // Finish segment, whose name carries "Finish" from GenerateSegment.
                        ClearField(_cachedMats);
                    }

                    SegmentList[inactivateIndex].SetActive(true); //cutscene can't be infinit

                    //show only cutscene tracks & after that show normal track
                    for (int srt = (inactivateIndex + 1); srt < SegmentList.Count; ++srt)
                    {
                        SegmentList[srt].SetActive(false);
                    }
                }

                // Past 0.85 of a cutscene the entry before the current one is hidden; this repeats
                // on every call beyond that point.
                if (w > 0.85f)
                {
                    SegmentList[_segmentsPassed - 1].SetActive(false);
                }
            }
            else
            {
                // Example: with _segmentsPassed 3 at w 0.5 on a straight, entry 2 is hidden, 3 and
                // 4 shown and 5 onward hidden; at 0 there is no previous entry to hide.
                int inactivateIndex = _segmentsPassed + 1;
                if (inactivateIndex < SegmentList.Count && !SegmentList[inactivateIndex].activeSelf)
                {
                    if (_segmentsPassed - 1 >= 0)
                    {
                        SegmentList[_segmentsPassed - 1].SetActive(false);
                    }

                    SegmentList[_segmentsPassed].SetActive(true);

                    if (!SegmentList[_segmentsPassed].name.Contains(SegmentType.Finish.ToString()))
                    {
                        ClearField(_cachedMats);
                    }

                    SegmentList[inactivateIndex].SetActive(true);

                    for (int srt = (inactivateIndex + 1); srt < SegmentList.Count; ++srt)
                    {
                        SegmentList[srt].SetActive(false);
                    }
                }
            }
        }

        /// <summary>
        /// Moves the player every frame between StartRacing and the end of the track.
        /// </summary>
        private void Update()
        {
            if (!_racingStarted)
                return;

            AdvanceObjectOnPipe(_player.gameObject, ref _currentMoveSegment);
        }
    }
}
