// The scenes that Loader loads, built from the game's own classes with blank placeholder art:
// 0 the loader, 1 the world (runners, level, cameras, managers), 2 the interface, 3 the shop, 4 the daily missions.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using VacuumShaders.CurvedWorld;
using static Example.B;
using Object = UnityEngine.Object;

namespace Example
{
    /// <summary>
    /// Builds the game's scenes in code, one builder per scene index, with Register pairing each
    /// index with its builder; every builder creates its objects and then hands them to the game's
    /// components through name and value pairs.
    /// </summary>
    public static class Scenes
    {
        /// <summary>
        /// The pattern length passed to PatternManager as patternLengthZ. Each pattern places its
        /// grips at z 20 and 65 and its coin waypoints at z 15, 35, 55 and 75, so all of them fall
        /// within one length of 90.
        /// </summary>
        public const float PatternLength = 90f;
        /// <summary>
        /// LevelRules.csv, Shop.json and DailyMissions.json are read from this folder with
        /// File.ReadAllText, which throws if a file is missing, so the World, Shop and Missions
        /// builders stop at that point.
        /// </summary>
        static readonly string DataFolder = Path.Combine(AppContext.BaseDirectory, "Assets", "Data");

        static readonly string[] NormalClothes = { "Liam_Tshirt", "Liam_Hoodie", "Liam_Suit" };
        static readonly string[] HeadAccessories = { "Liam_Hair", "Cap", "Cowboy_Hat" };
        /// <summary>
        /// These names are used twice: as the names of the extra skeletons that Runner builds after
        /// Liam's.
        /// </summary>
        static readonly string[] SpecialClothes = { "Robot", "Ninja" };
        /// <summary>
        /// Each name becomes one clip in the dancesAnimations array given to SC_CharacterSkins, in
        /// this order.
        /// </summary>
        static readonly string[] Dances = { "Hip Hop Dancing (1)", "Salsa Dancing", "Robot Dance" };
        /// <summary>
        /// Each entry yields one RopeSkin named after it, with a material named "Rope_" plus the
        /// entry, added to the rope list in this order.
        /// </summary>
        static readonly string[] RopeSkins = { "noir_defaut", "rouge", "bleu", "or", "arc_en_ciel" };
        /// <summary>
        /// Each name becomes one AudioClip in the clips array of SC_SoundManager, and the clips
        /// keep this order.
        /// </summary>
        static readonly string[] Sounds = { "landing", "tp", "death", "boost1", "boost2", "boost3", "canon", "grip", "bounce", "unlockSkin", "wheel", "piece_menu", "button" };

        /// <summary>
        /// The shop button's notification badge. Interface stores it here and Shop passes it on as
        /// go_notification_Object, so Shop receives null unless Interface has run first.
        /// </summary>
        static GameObject s_badge;

        /// <summary>
        /// Pairs each scene index with its builder, 0 to 4 as listed in the file's opening comment.
        /// </summary>
        public static void Register()
        {
            Host.RegisterScene(0, Loader);
            Host.RegisterScene(1, World);
            Host.RegisterScene(2, Interface);
            Host.RegisterScene(3, Shop);
            Host.RegisterScene(4, Missions);
        }

        /// <summary>
        /// Scene 0 holds a single object carrying the game's Loader component.
        /// </summary>
        static void Loader() => Add<global::Loader>(Go("Loader"));

        // ------------------------------------------------------------------------------------------ scene 1: the world

        static void World()
        {
            // The parent for every template in this scene (the text mesh, coin, coin patterns,
            // fireworks, grip bonus, pattern tiers and building). It is created with active set to
            // false, while the live objects sit outside it.
            var prefabs = Go("Prefabs", active: false).transform;

            // cameras
            var player = Go("MainCharacter", position: Vector3.zero, layer: "Character", tag: "CollideGripAndCoin");
            // The camera lives on its own rig rather than under the player. MainCamera gets both
            // the player-attached BaseView and ZoomView transforms. ZoomView's offset (0, 4, -15)
            // is half of BaseView's (0, 8, -30).
            var rig = Go("CameraRig");
            var camera = Go("Main Camera", rig.transform, new Vector3(0, 8, -30), tag: "MainCamera").AddComponent<Camera>();
            var baseView = Go("BaseView", player.transform, new Vector3(0, 8, -30));
            var zoomView = Go("ZoomView", player.transform, new Vector3(0, 4, -15));
            var mainCamera = Add<MainCamera>(rig, "target", player.transform, "cam", camera, "baseTransform", baseView.transform,
                "zoomTransform", zoomView.transform, "smoothTime", 0.15f, "zoomCurve", Curve(), "zoomCurve2", Curve());
            // A second camera object used for cinematics. It is given the player as its target and
            // the gameplay camera, so it can refer back to that camera.
            var cinematic = Go("CinematicCamera");
            Go("Camera", cinematic.transform).AddComponent<Camera>();
            Add<SC_CinematicCamera>(cinematic, "t_target", player.transform, "cam_gameplay", camera);

            // the ground: the death trigger below the level, and the surface the finish lands on
            var ground = Go("Ground", position: new Vector3(0, -25, 0));
            // The Ground component sits on the lower object, whose collider gets true as its last
            // argument. GroundSurface, just above it, gets false.
            Add<Ground>(ground);
            Box<BoxCollider>(ground, new Vector3(1000, 10, 200000), true);
            // GroundSurface is on the "Ground" layer and StartPlatform on "Environement". These
            // layer names must match the groundLayer and environementLayer masks given to the
            // player and the AI runners, spelling included.
            Box<BoxCollider>(Go("GroundSurface", position: new Vector3(0, -23, 0), layer: "Ground"), new Vector3(1000, 4, 200000), false);
            Box<BoxCollider>(Go("StartPlatform", position: new Vector3(0, -3, -4), layer: "Environement"), new Vector3(10, 4, 32), false);

            // the end
            var end = Go("EndLevel", position: new Vector3(0, 0, 500));
            // The finish sits at z 500. The Distances parent is offset to y -19.5 inside it, and
            // the TextMesh template under the prefabs root is what EndLevel receives for its
            // distance texts.
            Mesh(Go("FinishLine", end.transform));
            var texts = Go("Distances", end.transform, new Vector3(0, -19.5f, 0));
            var textMesh = Go("DistanceText", prefabs);
            textMesh.AddComponent<TextMesh>();
            Add<EndLevel>(end, "go_TextMesh_Prefab", textMesh, "textes_parent", texts.transform);
            Box<BoxCollider>(end, new Vector3(1000, 600, 4), true);

            // the runners
            var grip = new Material("Grip");
            // GripPrefab reads disabledMat from these settings as the second material of every
            // grip renderer, so the settings must exist before any grip is built.
            var gripSettings = So<GripSettings>("enabledMat", new Material("GripEnabled"), "activatedMat", new Material("GripActivated"), "disabledMat", new Material("GripDisabled"));
            // Runner returns seven particle systems. Here index 0 to 2 feed the three speed slots,
            // index 3 the boost array and index 4 to 6 the trail array, so Runner's creation order
            // decides which effect goes where.
            var particles = Runner(player, true);
            // Runner creates the "Rope" and "Crown" children that these Find calls look up by
            // name. Transform.Find also finds the Crown, even though it was created with active
            // set to false.
            var rope = player.transform.Find("Rope").GetComponent<LineRenderer>();
            // CullingMaskWithoutVisual is every layer except Character, the layer of all four
            // runners. CullingMashWithVisual is -1, meaning all layers.
            var mainCharacter = Add<MainCharacter>(player, "Crown", player.transform.Find("Crown").GetComponent<MeshRenderer>(), "mainCamera", mainCamera,
                "ground", ground.transform, "rope", rope, "environementLayer", (LayerMask)LayerMask.GetMask("Environement"),
                "groundLayer", (LayerMask)LayerMask.GetMask("Ground"), "minMaxBounceImpulse", new Vector2(20, 60),
                "speedParticles1", particles[0], "speedParticles2", particles[1], "speedParticles3", particles[2],
                "boostParticles", new[] { particles[3] }, "trail_speed_particles", new[] { particles[4], particles[5], particles[6] },
                "CullingMaskWithoutVisual", (LayerMask)~LayerMask.GetMask("Character"), "CullingMashWithVisual", (LayerMask)(-1));
            // GetComponentInChildren returns the first skeleton it finds. Runner creates Liam's
            // skeleton before Robot's and Ninja's, so this is expected to be Liam's.
            SetField(mainCharacter, "sc_CharSkel_current", player.GetComponentInChildren<SC_CharacterSkeleton>());
            var aiMaterials = new[] { new Material("Red"), new Material("Green"), new Material("Blue") };
            // Three AI racers. For i = 1, 2, 3 they start at z 50, 100 and 150 at height 30. They
            // are given spawnLocationY 40, 50 and 60 and percentageSpawnLocationZ 0.02, 0.04 and
            // 0.06.
            for (int i = 1; i <= 3; i++)
            {
                var racer = Go("AI_" + i, position: new Vector3(0, 30, 50 * i), layer: "Character", tag: "CollideGripAndCoin");
                Runner(racer, false);
                var ai = Add<AI>(racer, "ground", ground.transform, "rope", racer.transform.Find("Rope").GetComponent<LineRenderer>(),
                    "environementLayer", (LayerMask)LayerMask.GetMask("Environement"), "groundLayer", (LayerMask)LayerMask.GetMask("Ground"),
                    "Crown", racer.transform.Find("Crown").GetComponent<MeshRenderer>(), "collideWithObstacles", true, "takeBoosts", true,
                    "minMaxBounceImpulse", new Vector2(20, 60), "spawnLocationY", 30f + 10 * i, "percentageSpawnLocationZ", 0.02f * i);
                SetField(ai, "sc_CharSkel_current", racer.GetComponentInChildren<SC_CharacterSkeleton>());
                // All three racers share the same three materials.
                Add<SC_AI_Skin>(racer, "Li_materials", aiMaterials);
                // A rank label sits 4 units above each racer. LockRotationText and a Text are on
                // that same object.
                Add<LockRotationText>(Go("RankText", racer.transform, new Vector3(0, 4, 0))).gameObject.AddComponent<Text>();
            }

            // the level
            var coin = Go("Coin", prefabs, tag: "Untagged");
            coin.AddComponent<Coin>();
            Mesh(coin);
            // Sphere colliders in this file pass their shape as a Vector3 with only x set: 1.5
            // here, 22 for grips and 9 for the ring trigger.
            Box<SphereCollider>(coin, new Vector3(1.5f, 0, 0), true);
            // The two coin patterns, in order circle then line. Both are built from clones of the
            // coin above.
            var coinPatterns = So<CoinPatterns>("patterns", new[] { CoinCircle(prefabs, coin), CoinLine(prefabs, coin) }.ToList());
            var fireworks = Go("Fireworks", prefabs);
            for (int i = 0; i < 3; i++) Go("Firework_" + i, fireworks.transform).AddComponent<ParticleSystem>();
            // The grip bonus is the only entry in LevelManager's go_ld_prefabs array.
            var gripBonus = GripPrefab(prefabs, "GripBonus", Vector3.zero, gripSettings, grip);
            var container = Go("LevelContainer");
            // LevelRules.csv is read whole into a TextAsset when this scene is built.
            Add<LevelManager>(Go("LevelManager"), "endLevel", end.GetComponent<EndLevel>(),
                "levelRules", new TextAsset(File.ReadAllText(Path.Combine(DataFolder, "LevelRules.csv"))),
                "fireWorks", fireworks.transform, "coinPrefab", coin.GetComponent<Coin>(), "go_ld_prefabs", new[] { gripBonus },
                "myCoinPatterns", coinPatterns, "levelContainer", container.transform);
            // The first grip sits at z 40. Each of the five difficulty tiers is one child of the
            // prefabs root holding exactly one pattern.
            Add<PatternManager>(Go("PatternManager"), "firstGripPosition", new Vector3(0, 0, 40), "patternLengthZ", PatternLength,
                "patterns", new Patterns
                {
                    veryEasy = Tier(prefabs, "VeryEasy", p => GripsPattern(p, "Pattern_Grips", gripSettings, grip)),
                    easy = Tier(prefabs, "Easy", p => RingPattern(p, gripSettings, grip)),
                    medium = Tier(prefabs, "Medium", p => ObstaclePattern(p, gripSettings, grip)),
                    mediumHard = Tier(prefabs, "MediumHard", p => LoopingPattern(p, gripSettings, grip)),
                    hard = Tier(prefabs, "Hard", p => PortalPattern(p, gripSettings, grip)),
                });

            // the scenery
            var curved = Go("CurvedWorld");
            // SC_CurvedWorldManager follows the gameplay camera's transform, on the same object as
            // the CurvedWorld_Controller.
            curved.AddComponent<CurvedWorld_Controller>();
            Add<SC_CurvedWorldManager>(curved, "t_camera_target", camera.transform, "ac_curve", Curve());
            var building = Go("Building", prefabs);
            Mesh(building);
            // Both building patterns use the same building template. They differ only in
            // distanceFromLastZ, 60 and 90.
            Add<BuildingsSpawner>(Go("BuildingsSpawner", position: new Vector3(40, -20, 0)), "li_patterns",
                new[] { So<BuildingPattern>("distanceFromLastZ", 60f, "type", building), So<BuildingPattern>("distanceFromLastZ", 90f, "type", building) }.ToList());

            // the managers
            Add<GameManager>(Go("GameManager"), "mainCamera", mainCamera, "obstacleOpaque", new Material("ObstacleOpaque"),
                "obstacleTransparent", new Material("ObstacleTransparent"), "fadeDuration", 0.3f);
            Go("Rankings").AddComponent<Rankings>();
            Go("AiBattleManager").AddComponent<AiBattleManager>();
            // The rope list is filled after creation, one RopeSkin per name in RopeSkins.
            // RopeManager gets only the player's rope object; the AI ropes are not passed to it.
            var ropeSkins = So<RopeScriptableObject>();
            foreach (var name in RopeSkins)
                ropeSkins.RopeSkinList.Add(Set(new RopeSkin(), "name", name, "ropeMaterial", new Material("Rope_" + name)));
            Add<RopeManager>(Go("RopeManager"), "RopeScriptableObjectManager", ropeSkins, "Rope", rope.gameObject);
            var sound = Go("SoundManager");
            // Each clip is created with only a name, in the order of Sounds.
            Add<SC_SoundManager>(sound, "audioSource", sound.AddComponent<AudioSource>(),
                "clips", Sounds.Select(n => new AudioClip { name = n }).ToArray());
            var pouf = Go("CoinParticles");
            // The particle system is added to the same object that carries CoinParticles.
            Add<CoinParticles>(pouf, "_poufParticles", pouf.AddComponent<ParticleSystem>());
            Go("AdManager").AddComponent<AdManager>();
            Go("AdActionManager").AddComponent<AdActionManager>();
        }

        /// <summary>The parts a runner shares with the others: skeletons, clothes, accessories, dances, rope, crown, particles.</summary>
        static ParticleSystem[] Runner(GameObject runner, bool player)
        {
            // Each runner gets a 1 by 2 by 1 box whose last argument is false, and a kinematic
            // Rigidbody.
            Box<BoxCollider>(runner, new Vector3(1, 2, 1), false);
            runner.AddComponent<Rigidbody>().isKinematic = true;
            Transform liam = null;
            // Builds three skeletons in the order Liam, Robot, Ninja, each one unit down from the
            // runner and each with hand, foot and left-shoulder points. The order matters to
            // GetComponentInChildren in World.
            foreach (var skeletonName in new[] { "Liam" }.Concat(SpecialClothes))
            {
                var skeleton = Go(skeletonName, runner.transform, Vector3.down);
                skeleton.AddComponent<Animator>();
                Add<SC_CharacterSkeleton>(skeleton, "t_right_hand", Go("RightHand", skeleton.transform, new Vector3(0.5f, 1.5f, 0)).transform,
                    "t_left_hand", Go("LeftHand", skeleton.transform, new Vector3(-0.5f, 1.5f, 0)).transform,
                    "t_right_foot", Go("RightFoot", skeleton.transform, new Vector3(0.2f, 0, 0)).transform,
                    "t_left_foot", Go("LeftFoot", skeleton.transform, new Vector3(-0.2f, 0, 0)).transform,
                    "t_left_shoulder", Go("LeftShoulder", skeleton.transform, new Vector3(-0.4f, 1.4f, 0)).transform);
                // Keeps only the first skeleton's transform. On the first pass liam is null and
                // takes Liam's skeleton; later passes leave it unchanged. Everything below is
                // therefore built under Liam's skeleton.
                liam = liam ?? skeleton.transform;
            }
            // The mesh object is also named "Liam", so its path is runner/Liam/Liam. Its _Head and
            // _UpperBody children get three hair and three top renderers, numbered 0 to 2.
            var mesh = Go("Liam", liam).transform;
            var head = Go("_Head", mesh).transform;
            var upper = Go("_UpperBody", mesh).transform;
            for (int i = 0; i < 3; i++)
            {
                Go("Hair_" + i, head).AddComponent<SkinnedMeshRenderer>();
                Go("Top_" + i, upper).AddComponent<SkinnedMeshRenderer>();
            }
            Go("Liam_Pants", Go("_LowerBody", mesh).transform).AddComponent<SkinnedMeshRenderer>();
            var clothes = Go("Clothes", liam).transform;
            // Each normal outfit is a parent named after the entry with a skinned renderer child
            // named entry plus "_Mesh", for example Liam_Hoodie/Liam_Hoodie_Mesh.
            foreach (var name in NormalClothes) Go(name + "_Mesh", Go(name, clothes).transform).AddComponent<SkinnedMeshRenderer>();
            // Head accessories are created with active set to false. SC_CharacterSkins receives
            // two head-accessory parents: this one and the HeadBone at height 2.
            var accessories = Go("Accessories", liam, active: false).transform;
            foreach (var name in HeadAccessories) Mesh(Go(name, accessories));
            var headBone = Go("HeadBone", liam, new Vector3(0, 2, 0)).transform;
            Add<SC_CharacterSkins>(runner, "head_accesories_parent", new[] { accessories, headBone }, "t_normal_clothes_parent", clothes,
                "dancesAnimations", Dances.Select(d => Clip(d)).ToArray());
            // The child must be named "Rope", and the Crown below "Crown": World finds both by
            // these names right after Runner returns.
            var rope = Go("Rope", runner.transform).AddComponent<LineRenderer>();
            rope.sharedMaterial = new Material("Rope");
            Mesh(Go("Crown", runner.transform, new Vector3(0, 3, 0), active: false));
            // Seven particle systems named Particles_0 to Particles_6, returned in creation order
            // for World to index.
            var particles = new ParticleSystem[7];
            for (int i = 0; i < particles.Length; i++) particles[i] = Go("Particles_" + i, runner.transform).AddComponent<ParticleSystem>();
            return particles;
        }

        /// <summary>
        /// Creates an empty child of the prefabs root, lets the given builder fill it, then returns
        /// it. This is how each PatternManager tier gets its one pattern.
        /// </summary>
        static Transform Tier(Transform prefabs, string name, Action<Transform> fill)
        {
            var tier = Go(name, prefabs).transform;
            fill(tier);
            return tier;
        }

        /// <summary>
        /// A grip is a mesh using the shared grip material and the settings' disabled material, a
        /// Grip component that gets that renderer and a new Animator, and a sphere collider with 22
        /// as its size and true as its last argument.
        /// </summary>
        static GameObject GripPrefab(Transform parent, string name, Vector3 position, GripSettings settings, Material grip)
        {
            var go = Go(name, parent, position);
            var renderer = Mesh(go, grip, settings.disabledMat);
            Add<Grip>(go, "settings", settings, "main_mesh_renderers", new[] { renderer }, "ac_grip", go.AddComponent<Animator>());
            Box<SphereCollider>(go, new Vector3(22, 0, 0), true);
            return go;
        }

        /// <summary>
        /// A pattern holds one grip per position given, named Grip_0 onward. It always gets four
        /// coin waypoints at height 22 and z 15, 35, 55 and 75, tagged WaypointCoins. It is
        /// returned so the callers can add their feature to it.
        /// </summary>
        static GameObject Pattern(Transform tier, string name, GripSettings settings, Material grip, params Vector3[] grips)
        {
            var pattern = Go(name, tier);
            for (int i = 0; i < grips.Length; i++) GripPrefab(pattern.transform, "Grip_" + i, grips[i], settings, grip);
            for (int i = 0; i < 4; i++) Go("CoinWaypoint_" + i, pattern.transform, new Vector3(0, 22, 15 + 20 * i), tag: "WaypointCoins");
            return pattern;
        }

        /// <summary>
        /// Only this builder takes its pattern name from the caller. The other four use fixed
        /// names. All five put their two grips at (0, 32, 20) and (0, 32, 65).
        /// </summary>
        static void GripsPattern(Transform tier, string name, GripSettings settings, Material grip) =>
            Pattern(tier, name, settings, grip, new Vector3(0, 32, 20), new Vector3(0, 32, 65));

        static void RingPattern(Transform tier, GripSettings settings, Material grip)
        {
            var pattern = Pattern(tier, "Pattern_Ring", settings, grip, new Vector3(0, 32, 20), new Vector3(0, 32, 65));
            // The ring sits at z 42, about halfway between the grips at 20 and 65. Its Ring
            // component is given the Trigger on the child sphere as its collider, a speed of 45
            // and a duration of 0.6.
            var ring = Go("Ring", pattern.transform, new Vector3(0, 25, 42));
            ring.AddComponent<Animator>();
            Mesh(ring);
            var trigger = Go("Trigger", ring.transform);
            Box<SphereCollider>(trigger, new Vector3(9, 0, 0), true);
            Add<Ring>(ring, "collider", trigger.AddComponent<Trigger>(), "ringSpeed", 45f, "speedDuration", 0.6f);
        }

        static void ObstaclePattern(Transform tier, GripSettings settings, Material grip)
        {
            var pattern = Pattern(tier, "Pattern_Obstacle", settings, grip, new Vector3(0, 32, 20), new Vector3(0, 32, 65));
            var obstacle = Go("Obstacle", pattern.transform, new Vector3(0, 26, 42), layer: "Environement");
            // The obstacle is turned -90 degrees about x. Its two bumper visuals are created as
            // children and collected into the list Obstacle receives.
            obstacle.transform.localRotation = Quaternion.Euler(-90, 0, 0);
            obstacle.AddComponent<Animator>();
            Box<BoxCollider>(obstacle, new Vector3(8, 8, 2), true);
            Add<Obstacle>(obstacle, "visualObstacles", new[] { "Bumper_A", "Bumper_B" }.Select(n => { var v = Go(n, obstacle.transform); Mesh(v); return v; }).ToList());
            // A second, long box (8 by 2 by 30) at height -2, under the same z as the obstacle,
            // carries ObstacleLong.
            var longObstacle = Go("ObstacleLong", pattern.transform, new Vector3(0, -2, 42));
            Box<BoxCollider>(longObstacle, new Vector3(8, 2, 30), true);
            longObstacle.AddComponent<ObstacleLong>();
        }

        static void LoopingPattern(Transform tier, GripSettings settings, Material grip)
        {
            var pattern = Pattern(tier, "Pattern_Looping", settings, grip, new Vector3(0, 32, 20), new Vector3(0, 32, 65));
            var looping = Go("Looping", pattern.transform, new Vector3(0, 25, 42));
            var animator = looping.AddComponent<Animator>();
            // The clip carries an animation event at time 1 that names detachPlayer. Unity calls
            // an event's function on the components of the object that has the Animator, which
            // here also gets loopingManager.
            animator.Tie("looping", Clip("Looping", 1.2f, new AnimationEvent { time = 1f, functionName = "detachPlayer" }));
            Box<BoxCollider>(looping, new Vector3(10, 24, 4), true);
            // loopingManager follows a Center point 5 units up inside the looping. Its detach
            // speeds are 30 forward and 20 up.
            Add<loopingManager>(looping, "TargetFollow", Go("Center", looping.transform, new Vector3(0, 5, 0)).transform,
                "DetachSpeedForward", 30f, "DetachSpeedUp", 20f, "curveType", loopingManager.CurveType.Looping);
        }

        static void PortalPattern(Transform tier, GripSettings settings, Material grip)
        {
            // The portal at z 40 sends to PortalOut at (0, 30, 55), 15 units further and 5 higher.
            // The smoke particle system is added to the portal itself.
            var pattern = Pattern(tier, "Pattern_Portal", settings, grip, new Vector3(0, 32, 20), new Vector3(0, 32, 65));
            var portal = Go("Portal", pattern.transform, new Vector3(0, 25, 40));
            Box<BoxCollider>(portal, new Vector3(10, 24, 2), true);
            Add<portalManager>(portal, "portalOut", Go("PortalOut", pattern.transform, new Vector3(0, 30, 55)), "smokeEffect", portal.AddComponent<ParticleSystem>());
        }

        /// <summary>
        /// Six coin clones on a circle of radius 3 in the y–z plane, one every 60 degrees. For
        /// example, i = 0 gives (0, 0, 3) and i = 1 gives (0, about 2.6, 1.5).
        /// </summary>
        static MovingCoins CoinCircle(Transform prefabs, GameObject coin)
        {
            var circle = Go("CoinCircle", prefabs);
            for (int i = 0; i < 6; i++)
                Object.Instantiate(coin, circle.transform).transform.localPosition = new Vector3(0, 3 * (float)Math.Sin(i * Math.PI / 3), 3 * (float)Math.Cos(i * Math.PI / 3));
            return circle.AddComponent<MovingCoins>();
        }

        /// <summary>
        /// Five coin clones in a row along z at -6, -3, 0, 3 and 6, centred on the pattern.
        /// </summary>
        static MovingCoins CoinLine(Transform prefabs, GameObject coin)
        {
            var line = Go("CoinLine", prefabs);
            for (int i = 0; i < 5; i++) Object.Instantiate(coin, line.transform).transform.localPosition = new Vector3(0, 0, 3 * i - 6);
            return line.AddComponent<MovingCoins>();
        }

        // ------------------------------------------------------------------------------------------ scene 2: the interface

        static void Interface()
        {
            var canvas = Go("Canvas");
            canvas.AddComponent<Canvas>();
            var c = canvas.transform;
            var ui = Go("UIManager", c);
            // Click handlers call this at click time instead of capturing a reference. UIManager
            // is only added at the end of this method, so no instance exists while the buttons are
            // being built.
            UIManager Ui() => UIManager.Instance;

            // start screen
            var start = Go("StartScreen", c).transform;
            Button(start, "PlayButton", () => { Ui().OnClickPlayButtonSound(); Ui().StartGame(); }, "开始");
            var shopButton = Button(start, "ShopButton", () => SC_ShopScreen.Instance.Show_ShopScreen(true), "商店");
            // The badge is kept in the static field because the shop, built in a different scene,
            // needs it.
            var badge = s_badge = Go("NotificationBadge", shopButton.transform);
            Text(badge.transform, "Count", "0");
            Button(start, "MissionsButtonImage", () => SC_DailyMission.instance.OpenDailyMissionsButton(), "任务");
            // The double-gain component is created before its button so the click handler can
            // capture it directly.
            var doubleGain = Add<StartScreenDoubleCoinGain>(Go("DoubleCoinGain", c));
            var watch = Button(start, "ButtonWatchToDouble", () => doubleGain.AdRequest());
            var timer = Text(watch.transform, "TextChrono", "10 min");
            var logoWatch = Go("LogoWatch", watch.transform);
            Button(start, "SettingsButton", () => Ui().DisplayParameters(true), "设置");
            var raceText = Text(start, "RaceText");
            var wheelCount = Text(Go("WheelCount", start).transform, "Text");

            // hud
            var hud = Go("HudScreen", c).transform;
            var rank = Go("PlayerRank", hud);
            Add<PlayerRank>(rank, "playerPosition", Text(rank.transform, "Text"), "Curve", Curve());
            var progression = Image(hud, "LevelProgression");
            var flag = Go("Flag", hud).AddComponent<RectTransform>();
            var coinsHud = Go("CoinsHud", c).transform;
            var coinsCount = Text(coinsHud, "CoinsCount", "0");
            var coinIcon = Go("CoinIcon", coinsHud).AddComponent<RectTransform>();
            var collected = Go("CollectedCoins", c).transform;

            // end screen
            var end = Go("EndScreen", c, active: false).transform;
            var placement = Go("Placement", end).transform;
            var jump = Go("Jump", end).transform;
            var coins = Go("Coins", end).transform;
            var collectedText = Text(coins, "CollectedCoins", "0");
            var multiplyGain = Add<EndScreenMultiplyGain>(Go("MultiplyGain", c));
            var multiply = Button(end, "MultiplyButton", () => multiplyGain.AdRequest(), active: false);
            Add<MultiplyCoinEarn>(Go("MultiplyCoinEarn", c), "TxtMultiplyLetter", Text(multiply.transform, "MultiplyLetter"),
                "TxtMultiplyNumber", Text(multiply.transform, "MultiplyNumber"));
            var coinFollow = Go("CoinFollow", c);
            var coinParent = Go("CoinParent", coinFollow.transform).AddComponent<RectTransform>();
            Image(coinParent, "Image");
            var coinFollowText = Text(coinParent, "Text");
            var follow = Add<CoinFollow>(coinFollow, "_text", coinFollowText, "t_CoinParent", coinParent, "ac_coin_apparition", Curve());

            // long jump
            var record = Go("RecordLine", c);
            Text(record.transform, "Text", "0");
            var current = Go("CurrentLongJump", c, active: false);
            // The Text and SC_text_highscore are on the same object.
            current.AddComponent<Text>().gameObject.AddComponent<SC_text_highscore>();
            Add<LongJump>(Go("LongJump", c), "myText", Text(c, "LongJumpText"), "myTextEndScreen", Text(jump, "JumpText"));

            // settings and popups
            var parameters = Go("Parameters", c, active: false).transform;
            Text(Go("Vibration", parameters).transform, "Text");
            // The star, remove-ads and restore buttons get no click handler. Only the remove-ads
            // and restore buttons, along with privacy, are passed on to UIManager.
            Button(parameters, "ButtonStar", null);
            var removeAds = Button(parameters, "ButtonRemoveAds", null);
            var toggleSound = Toggle(parameters, "ToggleSound", v => Ui().EnableSound(v));
            var toggleVibration = Toggle(parameters, "ToggleVibration", v => Ui().EnableVibration(v));
            var restore = Button(parameters, "RestorePurchaseButton", null);
            var privacy = Button(parameters, "PrivacyButton", () => Ui().OnclickShowPrivacySettings());
            Button(parameters, "CloseSettingsButton", () => Ui().DisplayParameters(false));
            var rate = Go("RatePopup", c, active: false).transform;
            Button(rate, "RateButton", () => Ui().OpenRateTheGame());
            Button(rate, "LaterButton", () => Ui().DisplayPopupNotation(false));

            // wheel of fortune
            var wheel = Go("WheelOfFortune", c, active: false);
            var popup = Go("PopupParent", wheel.transform).transform;
            var newSkin = Go("NewSkinPanel", popup, active: false);
            // Every wheel button looks up WheelOfFortuneManager at click time, because these
            // buttons are built as arguments to the Add call that creates that component, before
            // it exists.
            var noThanksWheel = Button(popup, "NoThanksWheel", () => wheel.GetComponent<WheelOfFortuneManager>().NoThanks());
            noThanksWheel.gameObject.AddComponent<CanvasRenderer>();
            Button(newSkin.transform, "EquipSkinButton", () => wheel.GetComponent<WheelOfFortuneManager>().UnlockSkin(true));
            Button(newSkin.transform, "KeepSkinButton", () => wheel.GetComponent<WheelOfFortuneManager>().UnlockSkin(false));
            // The coin values are 100 for green, 200 for yellow and 500 for blue, and a spin lasts
            // 3.
            Add<WheelOfFortuneManager>(wheel, "Spinner", Go("Spinner", popup), "spinDuration", 3f,
                "GreenCoinValue", Text(popup, "GreenValue"), "YellowCoinValue1", Text(popup, "YellowValue1"),
                "YellowCoinValue2", Text(popup, "YellowValue2"), "BlueCoinValue", Text(popup, "BlueValue"),
                "BlueRewardPanelCoin", Go("BlueRewardCoin", popup), "BlueRewardPanelSkin", Go("BlueRewardSkin", popup),
                "SpinButton", Button(popup, "SpinButton", () => wheel.GetComponent<WheelOfFortuneManager>().SelectRandomReward(), "转动"),
                "SpinAgainButton", Button(popup, "SpinAgainButton", () => wheel.GetComponent<WheelOfFortuneManager>().AdRequest(), "再转一次"),
                "CoinValueGreen", 100, "CoinValueYellow", 200, "CoinValueBlue", 500,
                "NewSkinPanel", newSkin, "SkinIcon", Image(newSkin.transform, "SkinIcon"), "SkinRewardIcon", Image(popup, "SkinRewardIcon"),
                "DisableMask1", Go("DisableMask1", popup), "DisableMask2", Go("DisableMask2", popup),
                "DisableMask3", Go("DisableMask3", popup), "DisableMask4", Go("DisableMask4", popup),
                "animCurve", Curve(), "nothanks", noThanksWheel.transform);

            // death screen
            var death = Go("DeathScreen", c);
            var deathScreen = Go("Screen", death.transform, active: false).transform;
            var timerObject = Go("Timer", deathScreen);
            // Here the component is added first, so the buttons can capture it directly. Its
            // fields are then filled with Set once the screen, timer and buttons exist.
            var deathManager = death.AddComponent<DeathScreenReviveOrSkip>();
            var noThanks = Button(deathScreen, "NoThanksButton", () => deathManager.Failure(), "不用了");
            noThanks.gameObject.AddComponent<CanvasRenderer>();
            // The revive and skip buttons both call AdRequest on the same manager. No-thanks calls
            // Failure.
            Set(deathManager, "screen", deathScreen.gameObject, "timerGameObject", timerObject, "timerImage", timerObject.AddComponent<Image>(),
                "timerText", Text(timerObject.transform, "Text"),
                "reviveGameObject", Button(deathScreen, "ReviveButton", () => deathManager.AdRequest(), "复活").gameObject,
                "skipGameObject", Button(deathScreen, "SkipButton", () => deathManager.AdRequest(), "跳过").gameObject,
                "noThanksGameObject", noThanks.gameObject);

            // tutorial, daily reward, coin animation
            var tap = Go("TapToPlay", c, active: false);
            tap.AddComponent<TapToPlay>();
            Add<PlayAnimationCurve>(tap, "textToBlink", Text(tap.transform, "Text", "点击屏幕"), "curve", Curve());
            var daily = Go("DailyRewardScreen", c, active: false);
            Text(daily.transform, "Text", "每日奖励 +100");
            // The OK button only hides the daily reward screen. SC_DailyReward gets that screen's
            // transform.
            Button(daily.transform, "DailyRewardOkButton", () => daily.SetActive(false), "好的");
            Add<SC_DailyReward>(Go("DailyReward", c), "t_dailyRewardScreen", daily.transform);
            // The coin piece template lives under a UiPrefabs parent created with active set to
            // false. Flying coins end at the HUD coin icon.
            var piece = Go("Piece", Go("UiPrefabs", c, active: false).transform).AddComponent<RectTransform>();
            Add<CoinAnimation>(Go("CoinAnimation", c), "parentCoinAnimation", Go("CoinPieces", c).transform, "piecePrefab", piece,
                "endPositionCoins", coinIcon, "canvas", canvas.GetComponent<Canvas>(), "animCurveDisplay", Curve(), "animCurveMove", Curve());

            // UIManager is added last because its arguments refer to almost every object built
            // above. The EndPos point sits 500 to the right of StartPos along x, the span the
            // level progress flag is given.
            Add<UIManager>(ui, "startScreen", start, "endScreen", end, "txt_end", Text(placement, "EndText"), "img_end", Image(end, "EndBanner"),
                "collectButton", Button(end, "CollectButton", () => Ui().ClickCollect(), "领取", active: false).transform,
                "btnDoubleCoin", watch.GetComponent<Image>(), "LogoWatchBtn", logoWatch.transform, "txtTimer", timer,
                "winLossColors", So<WinLossColors>("winColor", new Sprite { name = "Win" }, "lossColor", new Sprite { name = "Loss" }),
                "overlayAlphaColor", Image(c, "Overlay", active: false),
                "t_HudScreen", hud, "txt_currentLevel", Text(hud, "CurrentLevel"), "txt_nextLevel", Text(hud, "NextLevel"),
                "LevelProgression", progression, "DrapeauProgression", flag,
                "StartPos", Go("StartPos", hud).AddComponent<RectTransform>(), "EndPos", Go("EndPos", hud, new Vector3(500, 0, 0)).AddComponent<RectTransform>(),
                "coin_global_hud", coinsHud, "txt_coincollected", collectedText, "Img_coincollected", Image(collected, "Image"),
                "txt_hud_coinsCount", coinsCount, "Img_hud_coinsCount", coinIcon, "txt_coinMultiplyBtn", Text(multiply.transform, "MultiplyCoins"),
                "_tapToPlay", tap.GetComponent<TapToPlay>(), "animationPop", Curve(), "animationFade", Curve(),
                "DeathReviveSkip", deathManager, "StartDoubleGain", doubleGain,
                "t_placement", placement, "t_jump", jump, "t_coins", coins, "t_share", Go("Share", end).transform,
                "t_placementInitial", Go("PlacementInitial", end).transform, "t_jumpInitial", Go("JumpInitial", end).transform,
                "t_coinsInitial", Go("CoinsInitial", end).transform, "t_shareInitial", Go("ShareInitial", end).transform,
                "curveMoveUiElementBig", Curve(), "curveMoveUiElementSmall", Curve(),
                "LogoInstagram", Go("LogoInstagram", end).transform, "LogoFacebook", Go("LogoFacebook", end).transform, "btnMultiply", multiply.transform,
                "parametersScreens", parameters, "toggleSound", toggleSound, "toggleVibration", toggleVibration,
                "go_removeAdsButton", removeAds.gameObject, "go_restorePurchaseButton", restore.gameObject, "go_privacyPolicyButton", privacy.gameObject,
                "PopUpNotationScreen", rate, "whellOfFortuneScreen", wheel, "go_recordLine", record, "go_cur_long_jump", current,
                "coin_follow", follow, "rect_crossPromoSquare", Go("CrossPromo", end).AddComponent<RectTransform>(),
                "txt_RaceStartScreen", raceText, "txt_WheelCountStartScreen", wheelCount);
        }

        // ------------------------------------------------------------------------------------------ scene 3: the shop

        static void Shop()
        {
            var canvas = Go("ShopCanvas").transform;
            var screen = Go("ShopScreen", canvas).transform;
            var prefabs = Go("ShopPrefabs", canvas, active: false).transform;
            // The tab button, content tab and skin button are templates under a prefabs parent
            // created with active set to false. SC_ShopScreen gets them along with the parents
            // Tabs and Contents.
            var tab = Go("TabButton", prefabs);
            tab.AddComponent<Image>();
            tab.AddComponent<Button>();
            Add<SC_TabButton>(tab, "txt_tab_name", Text(tab.transform, "Text"));
            var content = Go("ContentTab", prefabs);
            Go("Grid", content.transform);
            var skin = Go("SkinButton", prefabs);
            skin.AddComponent<Button>();
            Add<SC_SkinButton>(skin, "img_icon", Image(skin.transform, "Icon"), "go_lock", Go("Lock", skin.transform), "go_selected", Go("Selected", skin.transform));
            // The unlock and buy buttons are built identically. Each SC_BuyButton gets the Image
            // found on its own button as its icon, and a grey material.
            foreach (var name in new[] { "UnlockButton", "BuyButton" })
            {
                var button = Button(screen, name, null);
                Add<SC_BuyButton>(button.gameObject, "txt_buyValue", Text(button.transform, "Price"), "icon", button.GetComponent<Image>(), "GreyShaderMat", new Material("Grey"));
            }
            var shop = Go("ShopManager");
            // Looked up at click time because SC_ShopScreen is only added to this object further
            // down.
            SC_ShopScreen Manager() => shop.GetComponent<SC_ShopScreen>();
            Button(screen, "EarnCoinsButton", () => Manager().OnClickEarnMoneyWithAds(), "+250");
            Button(screen, "CloseShopButton", () => Manager().Show_ShopScreen(false), "返回");
            var catalogue = ScriptableObject.CreateInstance<SO_Shop>();
            // FromJsonOverwrite writes the JSON values into the fields of the new SO_Shop
            // instance. Fields the file does not mention keep their defaults.
            JsonUtility.FromJsonOverwrite(File.ReadAllText(Path.Combine(DataFolder, "Shop.json")), catalogue);
            Add<SC_ShopScreen>(shop, "so_shop", catalogue, "go_ContentTabPrefab", content, "go_ButtonTabPrefab", tab, "go_ButtonSkinPrefab", skin,
                "t_ContentTabsParent", Go("Contents", screen).transform, "t_ButtonTabsParent", Go("Tabs", screen).transform,
                "t_screenshop", screen, "camera_shop", Go("ShopCamera").AddComponent<Camera>(), "ac_random_skin_animation", Curve(),
                "go_notification_Object", s_badge);
        }

        // ------------------------------------------------------------------------------------------ scene 4: the daily missions

        static void Missions()
        {
            var canvas = Go("MissionsCanvas").transform;
            var screen = Go("DailyMissions", canvas, active: false).transform;
            var title = Go("Title", screen).transform;
            var manager = Go("DailyMissionManager");
            // Looked up at click time, since SC_DailyMission is added to the manager only after
            // the buttons and missions exist.
            SC_DailyMission Daily() => manager.GetComponent<SC_DailyMission>();
            var ok = Button(screen, "MissionsOkButton", () => Daily().OnClickStartDailyMission(), "好的");
            var next = Button(screen, "MissionsNextButton", () => Daily().OnClickNextDailyMission(), "下一步");
            // Four slots: the title first, then the three mission elements, which fill indices 1
            // to 3 in the loop.
            var elements = new[] { title, null, null, null };
            var missions = new SC_Mission[3];
            for (int i = 0; i < 3; i++)
            {
                var element = Go("Mission_" + i, screen).transform;
                elements[i + 1] = element;
                var progress = Go("InProgress", element).transform;
                var done = Go("Done", element).transform;
                // Mission logic objects sit under the manager, not under the screen. Their IDs run
                // 0 to 2, matching the order of the elements.
                missions[i] = Add<SC_Mission>(Go("MissionLogic_" + i, manager.transform), "i_MissionID", i, "MissionInProgress", progress,
                    "TextNameMissionProgress", Text(progress, "Name"), "JaugeProgress", Image(progress, "Gauge"), "JaugeNewProgress", Image(progress, "NewGauge"),
                    "TextJaugeProgress", Text(progress, "Progress"), "TextRewardMission", Text(progress, "Reward"),
                    "MissionDone", done, "TextNameMissionDone", Text(done, "Name"), "ProgressBarAnimation", Curve());
            }
            var list = ScriptableObject.CreateInstance<SC_DailyMissionsList>();
            // The missions list is filled from DailyMissions.json the same way as the shop
            // catalogue: fields absent from the file keep their defaults.
            JsonUtility.FromJsonOverwrite(File.ReadAllText(Path.Combine(DataFolder, "DailyMissions.json")), list);
            Add<SC_DailyMission>(manager, "ScreenDailyMission", screen, "BouttonOkDailyMission", ok.transform, "BouttonNextDailyMission", next.transform,
                "SubtitleDailyMission", Text(title, "Subtitle"), "ElementDailyMission", elements.ToList(), "li_Sc_Missions", missions.ToList(),
                "animationPop", Curve(), "list_missions", list);
        }
    }
}
