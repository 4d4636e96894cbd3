/*
 * Builds one robot from a complex-object file, binds its physics parts as the world reports them,
 * and drives it from a restricted Lua script. On each step, ExecuteScript calls the script's Run.
 * The script calls back registered methods that set latched direction and shooting state. Update
 * then turns that state into helix drive velocities and a turning torque. Queries about enemies go
 * through ObjectManager. Destroy runs over several steps: it plays particles, then removes the
 * scene nodes and schedules removal of the physics actors.
 */
using System.Collections.Generic;
using System.IO;
using SimplySim.Dynamics;
using SimplySim.Maths;
using SimplySim.Simulation.Engine;
using SimplySim.Xna.Engine.Scene;
using SimplySim.Xna.Engine.Controllers;
using SimplySim.Xna.Engine.Entities;
using SimplySim.Xna.Engine.Resources;
using SimplySim.Events;

using SimplySim;

using Microsoft.Xna.Framework;

using NLua;

namespace PridaBex
{
    public class NanoBot : MovingObject
    {
        /// <summary>
        /// The root scene node of the loaded complex object. NodeBody is its first grandchild.
        /// </summary>
        private SceneNode _nodeNanoBot;
        private DriveJoint _forwardHelixDrive;
        private DriveJoint _rearHelixDrive;
        private IDynamicActor _rightWheel;
        private IDynamicActor _leftWheel;
        private IDynamicActor _forwardHelix;
        private IDynamicActor _rearHelix;
        private IDynamicActor _body;

        /// <summary>
        /// This is the change in helix target velocity per second. With timeStep 0.016, each step
        /// shifts the target by 62 × 0.016 = 0.992.
        /// </summary>
        private const float HelixDamping = 62f;
        /// <summary>
        /// Move clamps the helix target velocity it reads to ±80 before adding the step's change.
        /// </summary>
        private const float MaxVelocity = 80f;
        private const float VelocityCorrection = 25f;
        
        private RayDesc _tractorRayDesc;
        private SceneNode _tractorRayNode;
        private SceneNode _tractorConeNode;
        private SceneNode _tractorHitNode;

        /// <summary>
        /// Holds the script source text. It stays null until AIScript is assigned, and
        /// ExecuteScript keeps calling only the placeholder Run until then.
        /// </summary>
        private string _AI_Script;
        private Lua lua;
        /// <summary>
        /// Obstacles farther than this are not reported by IsNextObstacleWall. Scripts read the
        /// value through MaxDistanceView().
        /// </summary>
        public const float MaxDistanceView = 40f;
        /// <summary>
        /// Latched turn state from the script: 1 is right, -1 is left and 0 is none. It stays set
        /// until another call changes it.
        /// </summary>
        private int _scriptHorizontalDirection;
        private int _scriptFrontDirection;
        private bool _isShooting;

        /// <summary>
        /// Holds the distance and contact point of the last tractor hit. The Distance and Contact
        /// properties write it, and the Shoot setter draws from it.
        /// </summary>
        private RayHit _ray;
        private SimplySim.DataModel.SimplyParticle _tractorParticle;
        /// <summary>
        /// Counts time since the hit particle was attached. StandBy advances it and resets it to
        /// zero once it reaches _particleDuration.
        /// </summary>
        private float _elapsedTime;
        /// <summary>
        /// A value of zero means destruction has not started. Destroy adds each step's time until
        /// it reaches _particleDuration.
        /// </summary>
        private float _destructionTime;
        private bool _hasParticles;

        /// <summary>
        /// Half the explosion particle's duration. It is the wait both before removing the hit
        /// particle and before tearing the robot down.
        /// </summary>
        private float _particleDuration;
        private SimplySim.DataModel.SimplyParticle _destructionParticle1;
        private SimplySim.DataModel.SimplyParticle _destructionParticle2;
        private SimplySim.DataModel.SimplyParticle _explodeParticle;

        private float _HP = 100;

        private ObjectManager _objectManager;
        private PhysicsWorld _world;

        private Construction _construct;
        private SceneManager _scene;
        /// <summary>
        /// On a client, Move returns at once, so script state never drives the physics there.
        /// </summary>
        private bool _isClient;
        /// <summary>
        /// True until the script text has been run once, so LoadScript runs only on the first step
        /// that has a script.
        /// </summary>
        private bool _isFirst;
        private string _player_name;
        /// <summary>
        /// Once set by any script error, ExecuteScript returns immediately for the rest of this
        /// robot's life.
        /// </summary>
        private bool _haveScriptException;

        /// <summary>
        /// base("NanoBot") has already set Name (for example NanoBot3) when this body runs.
        /// CreateComplexObject uses that Name for the object, and BindDrives and BindActors use it
        /// as the id prefix they match.
        /// </summary>
        public NanoBot(PhysicsWorld world, Construction construct, SceneManager scene, ObjectManager objectManager, bool isClient, string player_name) : base("NanoBot")
        {
            _isFirst = true;
            _ray = new RayHit();
            _world = world;
            _scene = scene;
            _objectManager = objectManager;
            _isClient = isClient;
            _AI_Script = null;
            _player_name = player_name;
            _haveScriptException = false;


            SimplySim.Xna.Engine.ContentProvider provider = construct.XnaEngineConstruct.ContentProvider;
            // This changes the root directory on the shared content provider, so every later load
            // through the same Construction uses this folder.
            provider.RootDirectory = System.Environment.CurrentDirectory + "\\Content\\";
            
            var nanobot = construct.DataModelConstruct.LoadComplexObject(new SimplySim.IO.Path(provider.RootDirectory + "/Nanobot/Nanobot.cob").GetAbsolute());
            _nodeNanoBot = construct.EngineConstruct.CreateComplexObject(world, nanobot, Name);
            
            // Spawns the robot 2 units above the origin, turned a quarter turn about Y. The Pose
            // and Rotate setters can move it afterwards.
            _nodeNanoBot.WorldTranslation = new Microsoft.Xna.Framework.Vector3(0, 2, 0);
            _nodeNanoBot.WorldRotation = Microsoft.Xna.Framework.Quaternion.CreateFromAxisAngle(Microsoft.Xna.Framework.Vector3.UnitY, MathHelper.PiOver2);

            // Every robot receives every drive joint and complex-object actor event in the world,
            // so the handlers keep only ids that start with this robot's Name. The physics fields
            // stay null until these events arrive.
            world.JointAddedFiltered.Subscribe(new JointEventFilter("Drive"), BindDrives);
            world.ActorAddedFiltered.Subscribe(new ActorEventFilter("ComplexObject"), BindActors);

            _construct = construct;
            _hasParticles = false;
            _elapsedTime = 0f;
            _tractorParticle = construct.DataModelConstruct.LoadParticle(new SimplySim.IO.Path(construct.XnaEngineConstruct.ContentProvider.RootDirectory + "/Particles/TractorHitParticle.par").GetAbsolute());
            _destructionParticle1 = construct.DataModelConstruct.LoadParticle(new SimplySim.IO.Path(construct.XnaEngineConstruct.ContentProvider.RootDirectory + "/Particles/DestructionParticle1.par").GetAbsolute());
            _destructionParticle2 = construct.DataModelConstruct.LoadParticle(new SimplySim.IO.Path(construct.XnaEngineConstruct.ContentProvider.RootDirectory + "/Particles/DestructionParticle2.par").GetAbsolute());
            _explodeParticle = construct.DataModelConstruct.LoadParticle(new SimplySim.IO.Path(construct.XnaEngineConstruct.ContentProvider.RootDirectory + "/Particles/ExplodeParticle.par").GetAbsolute());
            // Duration is read through .Value, so the particle file must define a duration, or
            // this throws.
            _particleDuration = _explodeParticle.Duration.Value * 0.5f;
            // This must come after CreateComplexObject, because LoadTractorRay hangs its nodes
            // under NodeBody.
            LoadTractorRay();

            //Creation d'un interpreteur Lua en CLR 
            lua = new Lua();
            // Functions are registered before the globals are stripped, so the host-registered
            // functions stay reachable while the listed Lua and bridge globals become nil.
            RegisterNanobotFunctions();             
            RestrictScriptEnvironment();
        }

        /// <summary>
        /// These global names are cleared before any script runs: the CLR bridge functions, the os,
        /// io and debug libraries, module loading, and every function that loads or compiles code
        /// from text or files.
        /// </summary>
        private static readonly string[] RestrictedGlobals =
        {
            "luanet", "import", "import_type", "load_assembly", "make_object", "free_object",
            "get_method_bysig", "get_constructor_bysig", "CLRPackage",
            "os", "io", "debug", "package", "require", "module",
            "dofile", "loadfile", "loadlib", "load", "loadstring", "getfenv", "setfenv"
        };

        /// <summary>
        /// Each name is assigned nil by running a one-line chunk. This runs once, at construction,
        /// before LoadScript executes the AI script.
        /// </summary>
        private void RestrictScriptEnvironment()
        {
            foreach (string name in RestrictedGlobals)
                lua.DoString(name + " = nil");
        }
        public string AIScript 
        {
            get { return _AI_Script; }
            set { _AI_Script = value; }
        }
        public string PlayerName
        {
            get { return _player_name; }
        }

        /// <summary>
        /// Each call binds a Lua global to a public method of this instance, looked up by name
        /// through reflection. Some Lua names differ from the method names (MaxDistanceView and HP
        /// map to GetMaxDistanceView and GetHP). Lua numbers come back as double, which is why
        /// several queries return double.
        /// </summary>
        public void RegisterNanobotFunctions()
        {
            // Run is bound to an empty method, so calling Run works before a script exists. A
            // script that defines its own global Run replaces this binding.
            lua.RegisterFunction("Run",this, GetType().GetMethod("Run"));
            lua.RegisterFunction("MaxDistanceView", this, GetType().GetMethod("GetMaxDistanceView"));
            lua.RegisterFunction("HP", this, GetType().GetMethod("GetHP"));
            lua.RegisterFunction("XPosition", this, GetType().GetMethod("XPosition"));
            lua.RegisterFunction("YPosition", this, GetType().GetMethod("YPosition"));
            lua.RegisterFunction("Rotation", this, GetType().GetMethod("Rotation"));
            lua.RegisterFunction("IsShooting", this, GetType().GetMethod("IsShooting"));
            lua.RegisterFunction("IsMoving", this, GetType().GetMethod("IsMoving"));
            lua.RegisterFunction("IsMovingForward", this, GetType().GetMethod("IsMovingForward"));
            lua.RegisterFunction("IsMovingBackward", this, GetType().GetMethod("IsMovingBackward"));
            lua.RegisterFunction("IsTurning", this, GetType().GetMethod("IsTurning"));
            lua.RegisterFunction("IsTurningRight", this, GetType().GetMethod("IsTurningRight"));
            lua.RegisterFunction("IsTurningLeft", this, GetType().GetMethod("IsTurningLeft"));
            lua.RegisterFunction("IsNextObstacleWall", this, GetType().GetMethod("IsNextObstacleWall"));
            lua.RegisterFunction("TurnRight", this, GetType().GetMethod("TurnRight"));
            lua.RegisterFunction("TurnLeft", this, GetType().GetMethod("TurnLeft"));
            lua.RegisterFunction("MoveForward", this, GetType().GetMethod("MoveForward"));
            lua.RegisterFunction("MoveBackward", this, GetType().GetMethod("MoveBackward"));
            lua.RegisterFunction("StopMoving", this, GetType().GetMethod("StopMoving"));
            lua.RegisterFunction("StopTurning", this, GetType().GetMethod("StopTurning"));
            lua.RegisterFunction("StartShooting", this, GetType().GetMethod("StartShooting"));
            lua.RegisterFunction("StopShooting", this, GetType().GetMethod("StopShooting"));
            lua.RegisterFunction("EnemyName", this, GetType().GetMethod("EnemyName"));
            lua.RegisterFunction("IsNextObstacleEnemy", this, GetType().GetMethod("IsNextObstacleEnemy"));
            lua.RegisterFunction("XPositionEnemy", this, GetType().GetMethod("XPositionEnemy"));
            lua.RegisterFunction("YPositionEnemy", this, GetType().GetMethod("YPositionEnemy"));
            lua.RegisterFunction("RotationEnemy", this, GetType().GetMethod("RotationEnemy"));
            lua.RegisterFunction("IsShootingOnMe",this, GetType().GetMethod("IsShootingOnMe"));
            lua.RegisterFunction("GetEnemyShooterNb", this, GetType().GetMethod("GetEnemyShooterNb"));
            lua.RegisterFunction("GetEnemyShootingAngle", this, GetType().GetMethod("GetEnemyShootingAngle"));
            lua.RegisterFunction("DistanceToNextObstacle", this, GetType().GetMethod("DistanceToNextObstacle"));
            lua.RegisterFunction("EnemiesAliveNbr", this, GetType().GetMethod("EnemiesAliveNbr"));
            lua.RegisterFunction("DistanceToNextObstacle", this, GetType().GetMethod("DistanceToNextObstacle"));             
        }

        /// <summary>
        /// This is called once per step with the step length. It loads the script on first use and
        /// then calls whatever global Run holds at that moment.
        /// </summary>
        public void ExecuteScript(float TimeStep)
        {
            if (_haveScriptException) return;

            try
            {
                // The script text is loaded on the first step that has it, so that AIScript can be
                // assigned after construction (a client's script comes later, over the network).
                // The script is expected to redefine Run.
                if (_isFirst && AIScript != null)
                {
                    this.LoadScript();
                    _isFirst = false;
                }
                // The step length is passed as the single argument to Run.
                object[] args = { TimeStep };
                lua.GetFunction("Run").Call(args);
            }
            catch (System.Exception error)
            {
                // After the first error, the script is never called again. The message is only
                // written to the console.
                _haveScriptException = true;
                System.Console.WriteLine(error.Message);
            }
        }

        /// <summary>
        /// DoString runs the whole chunk. Top-level statements execute at this point, and function
        /// definitions such as Run become globals. Calling this again runs the chunk again.
        /// </summary>
        public void LoadScript()
        {
            if (AIScript != null)
                lua.DoString(AIScript);
        }

        public override SceneNode NodeObject
        {
            get 
            {
                return _nodeNanoBot;
            }
        }

        public SceneNode NodeBody
        {
            get
            {
                // This depends on the hierarchy of the loaded .cob file. It throws if the root
                // node lacks a child, or that child lacks a child.
                return NodeObject.Children[0].Children[0];
            }
        }

        public override IDynamicActor Actor
        {
            get
            {
                return _body;
            }
        }

        /// <summary>
        /// Casts along the body's forward axis. The origin is the body position, and the direction
        /// is the body's -Z axis in world space. The Y part of the direction is dropped so the ray
        /// stays level even when the body is tilted, and the result is normalized. The same RayDesc
        /// object is updated and returned on every read.
        /// </summary>
        public RayDesc TractorRay
        {
            get
            {
                _tractorRayDesc.Origin = _body.WorldPose.t;
                SimplySim.Maths.Vector3 rayDirection = _body.WorldPose.M * -SimplySim.Maths.Vector3.UnitZ;
                rayDirection.Y = 0;
                _tractorRayDesc.Direction = rayDirection.Unit;
                return _tractorRayDesc;
            }
        }

        private void Move(float timeStep, int frontDirection, int horizontalDirection)
        {
            // Both drives are steered from the forward drive's current target. For example, a
            // stored target of 80.992 is read as 80.
            float velocity = System.Math.Max(System.Math.Min(_forwardHelixDrive.TargetVelocity, MaxVelocity), -MaxVelocity);

            // With no forward or backward command, the target decays toward zero by 62 × timeStep
            // each step. It can cross zero by at most one step's change, and the next step then
            // pulls it back the other way.
            if (frontDirection == 0)
            {
                if (velocity > 0)
                {
                    _forwardHelixDrive.TargetVelocity = velocity - HelixDamping * timeStep;
                    _rearHelixDrive.TargetVelocity = velocity - HelixDamping * timeStep;
                }
                else if (velocity < 0)
                {
                    _forwardHelixDrive.TargetVelocity = velocity + HelixDamping * timeStep;
                    _rearHelixDrive.TargetVelocity = velocity + HelixDamping * timeStep;
                }
            }
            else
            {
                // A forward or backward command adds ±62 × timeStep each step. Starting from 0 at
                // 60 steps per second, the target reaches the 80 cap after about 1.3 s. The stored
                // value can sit at most one increment past 80 until the next clamp.
                _forwardHelixDrive.TargetVelocity = velocity + frontDirection * HelixDamping * timeStep;
                _rearHelixDrive.TargetVelocity = velocity + frontDirection * HelixDamping * timeStep;
            }
            
            TransformMatrix world = _body.WorldPose;
            //Correction of turning sense
            SimplySim.Maths.Vector3 upVector = world.M * SimplySim.Maths.Vector3.UnitY;
            // The world-space up vector has positive Y when the robot is upright. In that case the
            // sign is flipped, so TurnRight (1) applies -1000 about local Y. When the robot is
            // upside down, the sign is kept.
            if (upVector.Y > 0)
                horizontalDirection = -horizontalDirection;
            _body.AddLocalTorque((1000f * horizontalDirection * SimplySim.Maths.Vector3.UnitY));
            
            // Each helix gets a force along its local Z that is proportional to its own spin about
            // Z times 25. The rear helix uses the opposite sign.
            _forwardHelix.AddLocalForce(new SimplySim.Maths.Vector3(0, 
                                                          0, 
                                                          _forwardHelix.LocalAngularVelocity.Z * VelocityCorrection));
            _rearHelix.AddLocalForce(new SimplySim.Maths.Vector3(0, 
                                                       0, 
                                                       -_rearHelix.LocalAngularVelocity.Z * VelocityCorrection));
        }

        /// <summary>
        /// This runs only through Update, after the body actor is bound. Shooting is processed
        /// before the movement for the same step.
        /// </summary>
        protected override void Move(float timeStep)
        {
            if (_isClient)
                return;

            int horizontalDirection = this._scriptHorizontalDirection;
            int frontDirection = this._scriptFrontDirection;

            if(_isShooting)
                LaunchDestructionRay(timeStep);

            this.Move(timeStep, frontDirection, horizontalDirection);
        }

        /// <summary>
        /// The script setters below only latch state. Move reads it on the next physics step.
        /// </summary>
        public void TurnRight()
        {
            this._scriptHorizontalDirection = 1;
        }

        public void TurnLeft()
        {
            this._scriptHorizontalDirection = -1;
        }

        /// <summary>
        /// An empty placeholder, so Lua has a Run before any script redefines it.
        /// </summary>
        public void Run(double timeStep)
        {

        }

        public void MoveForward()
        {
            this._scriptFrontDirection = 1;
        }

        public void MoveBackward()
        {
            this._scriptFrontDirection = -1;
        }

        public void StopMoving()
        {
            this._scriptFrontDirection = 0;
        }

        public void StopTurning()
        {
            this._scriptHorizontalDirection = 0;
        }

        /// <summary>
        /// Shooting starts only if the tractor ray hits something farther than 0.01. Otherwise
        /// nothing changes.
        /// </summary>
        public void StartShooting()
        {
            EnableTractorRay();
        }

        public void StopShooting()
        {
            // 0.017 is the time passed to StandBy, which advances the hit-particle timer by that
            // amount.
            DisableTractorRay(0.017f);
        }

        public SimplySim.Maths.Vector3 Pose
        {
            get 
            {
                // Before the body actor is bound, the position reads as the origin.
                if (Actor == null)
                    return new SimplySim.Maths.Vector3(0, 0, 0);
                else
                    return Actor.WorldPose.t;
            }

            set 
            {
                // This places the root node with an identity rotation, so setting Pose also clears
                // any rotation. Set Rotate after Pose to keep a heading.
                NodeObject.WorldPose = Converter.ToXna(new TransformMatrix(SimplySim.Maths.Matrix.Identity, value));
            }
        }

        public float Rotate
        {
            get 
            {
                // Before the body actor is bound, the rotation reads as 0.
                if (Actor == null)
                    return 0.0f;
                SimplySim.Maths.Matrix mat = Actor.WorldPose.M;

                // The yaw is taken from the body's rotation matrix with Atan2(M31, M11). An
                // identity rotation gives Atan2(0, 1) = 0. C#'s % keeps the sign of its left
                // operand.
                float yaw = (float)System.Math.Atan2(mat.M31, mat.M11) % MathHelper.TwoPi;
                return (-yaw);
            }

            set 
            {
                // The setter writes the scene node's rotation about Y, while the getter reads the
                // physics body's pose.
                NodeObject.WorldRotation = Microsoft.Xna.Framework.Quaternion.CreateFromAxisAngle(Microsoft.Xna.Framework.Vector3.UnitY, value);
            }
        }

        public bool Shoot
        {
            get 
            {
                return _isShooting;
            }

            set 
            {
                _isShooting = value;
                // Setting true draws the ray from the stored _ray. Setting false hides the ray and
                // advances the hit-particle timer by a full second through StandBy(1f).
                if (_isShooting)
                    LaunchTractorRay(_ray);
                else
                    StandBy(1f);
            }
        }

        public float Distance
        {
            get 
            {
                return _ray.Distance;
            }
            set 
            {
                _ray.Distance = value;
            }
        }

        public SimplySim.Maths.Vector3 Contact
        {
            get
            {
                return _ray.ContactPoint;
            }
            set 
            {
                _ray.ContactPoint = value;
            }
        }

        public float HP
        {
            get 
            {
                return _HP;
            }

            set 
            {
                _HP = value;
            }
        }

        public float GetHP()
        {
            return this.HP;
        }

        public bool IsShooting()
        {
            return this.Shoot;
        }

        public string EnemyName()
        {
            // When ObjectManager reports no target, the name falls back to "NoPlayer".
            NanoBot nanoBot = _objectManager.getCible(this);
            if (nanoBot != null)
                return nanoBot.PlayerName;
            else
                return "NoPlayer";
        }

        /// <summary>
        /// Returns the latched forward state -1, 0 or 1 as a Lua-friendly number. IsTurning does
        /// the same for turning.
        /// </summary>
        public double IsMoving()
        {
            return this._scriptFrontDirection;
        }

        public bool IsMovingForward()
        {
            return (this._scriptFrontDirection == 1);
        }

        public bool IsMovingBackward()
        {
            return (this._scriptFrontDirection == -1);
        }

        public double IsTurning()
        {
            return this._scriptHorizontalDirection;
        }

        public bool IsTurningRight()
        {
            return (this._scriptHorizontalDirection == 1);
        }

        public bool IsTurningLeft()
        {
            return (this._scriptHorizontalDirection == -1);
        }

        public float DistanceToNextObstacle()
        {
            return _objectManager.DistanceToNextObstacle(this);
        }

        public bool IsShootingOnMe()
        {
            return _objectManager.IsShootingOnMe(this);
        }

        public double EnemiesAliveNbr()
        {
            return _objectManager.EnemiesAliveNbr(this);
        }

        public bool IsNextObstacleEnemy()
        {
            return _objectManager.IsNextObstacleEnemy(this);
        }

        public bool IsNextObstacleWall()
        {
            // Uses the same level ray as the tractor beam. Nothing hit, or a hit beyond 40 units,
            // counts as no wall.
            RayHit ray = _world.Base.RayCastClosest(this.TractorRay);
            // Within view range, the closest obstacle is a wall unless it is a robot.
            if (ray == null || ray.Distance > MaxDistanceView)
                return false;
            else
                return !IsNextObstacleEnemy();
        }

        public double GetEnemyShooterNb()
        {
            List<NanoBot> shooters = _objectManager.getShooters(this);
            return shooters.Count;
        }

        /// <summary>
        /// The script's index arrives as a double and is truncated to int. The result is the angle
        /// to that shooter in the X–Z plane, in radians within [-π, π]. A shooter 1 unit along +X
        /// and 1 unit along +Z gives π/4. Any exception, such as an index out of range, also yields
        /// 0, the same value as a shooter straight along +X.
        /// </summary>
        public double GetEnemyShootingAngle(double num)
        {
            try
            {
                NanoBot shooter = _objectManager.getShooters(this)[(int)num];
                return System.Math.Atan2(shooter.Pose.Z - this.Pose.Z,
                                               shooter.Pose.X - this.Pose.X);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Returns 0 when there is no target, so an enemy really at X = 0 reads the same.
        /// </summary>
        public double XPositionEnemy()
        {
            NanoBot cible = _objectManager.getCible(this);

            if (cible == null)
                return 0;

            return cible.Pose.X;
        }

        public double YPositionEnemy()
        {
            NanoBot cible = _objectManager.getCible(this);

            if (cible == null)
                return 0;

            // The script's Y is world Z, because the robots move in the X–Z plane. The same holds
            // for YPosition.
            return cible.Pose.Z;
        }

        public double RotationEnemy()
        {
            NanoBot cible = _objectManager.getCible(this);
            if (cible == null)
                return 0.0;
            return cible.Rotate;
        }

        public float GetMaxDistanceView()
        {
            return NanoBot.MaxDistanceView;
        }

        public double XPosition()
        {
            return Pose.X;
        }

        public double YPosition()
        {
            return Pose.Z;
        }

        public double Rotation()
        {
            return Rotate;
        }

        private void BindDrives(object sender, SimplySim.Events.EventArgs<PhysicsJoint> args)
        {
            string id = args.Item.Id;
            
            // The event filter passes only joints of the "Drive" kind, and this cast relies on
            // that.
            DriveJoint drive = (DriveJoint)args.Item.Joint;

            // Only ids that start with this robot's Name and end with a known suffix are kept.
            // Other robots' parts are ignored.
            if (id.EndsWith("ForwardHelix") && id.StartsWith(Name))
                _forwardHelixDrive = drive;
            else if(id.EndsWith("RearHelix") && id.StartsWith(Name))
                _rearHelixDrive = drive;
        }

        private void BindActors(object sender, SimplySim.Events.EventArgs<PhysicsActor> args)
        {
            string id = args.Item.Id;
            IDynamicActor actor = (IDynamicActor)args.Item.Actor;
            
            // The checks run in order, and the first matching suffix wins. A matching id fills
            // exactly one field.
            if (id.EndsWith("Wheel_Right") && id.StartsWith(Name))
                _rightWheel = actor;
            else if(id.EndsWith("Wheel_Left") && id.StartsWith(Name))
                _leftWheel = actor;
            else if (id.EndsWith("Helix1") && id.StartsWith(Name))
                _forwardHelix = actor;
            else if (id.EndsWith("Helix2") && id.StartsWith(Name))
                _rearHelix = actor;
            else if (id.EndsWith("Body") && id.StartsWith(Name))
                _body = actor;
        }

        private void LaunchDestructionRay(float timeStep)
        {
            // The ObjectManager handles the hit, identified by this robot's Name, and receives the
            // step length.
            _objectManager.LaunchDestructionRay(this.Name, timeStep);
        }

        private void EnableTractorRay()
        {
            RayHit ray = _world.Base.RayCastClosest(this.TractorRay);

            if (ray == null)
                return;
            else if (ray.Distance <= 0.01f)
                return;
            else
            {
                // Distance is stored before Shoot is set, so the Shoot setter's draw uses the new
                // length. LaunchTractorRay with the fresh hit then runs again, and its contact
                // point positions the hit particle.
                this.Distance = ray.Distance;
                this.Shoot = true;
                this.Contact = ray.ContactPoint;
                LaunchTractorRay(ray);
            }
        }

        private void DisableTractorRay(float timeStep)
        {
            _isShooting = false;
            StandBy(timeStep);
        }

        private void LoadTractorRay()
        {
            // The hit node is created here but has no parent until the first launch attaches it
            // under the body.
            _tractorRayDesc = new SimplySim.Dynamics.RayDesc();

            //Initialisation des nodes
            _tractorHitNode = new SceneNode();
            _tractorRayNode = NodeBody.CreateChildSceneNode();
            _tractorRayNode.AttachEntity(new BasicEntity("tractorRay", "Ressources/Traktor_ray"));
            _tractorRayNode.GetEntity("tractorRay").IsVisible = false;
            // The ray sits 0.25 and the cone 0.3 along the body's local Z, and both start hidden.
            // The cone is flipped half a turn about X.
            _tractorRayNode.RelativeTranslation = Microsoft.Xna.Framework.Vector3.UnitZ * 0.25f;

            _tractorConeNode = NodeBody.CreateChildSceneNode();
            _tractorConeNode.AttachEntity(new BasicEntity("tractorCone", "Ressources/Traktor_cone"));
            _tractorConeNode.GetEntity("tractorCone").IsVisible = false;
            _tractorConeNode.RelativeRotation = Microsoft.Xna.Framework.Quaternion.CreateFromAxisAngle(Microsoft.Xna.Framework.Vector3.UnitX, MathHelper.Pi);
            _tractorConeNode.RelativeTranslation = Microsoft.Xna.Framework.Vector3.UnitZ * 0.3f;
        }

        public void LaunchTractorRay(RayHit ray)
        {
            // Scaling Z by -distance stretches the ray mesh along -Z, the direction TractorRay
            // casts, to the hit length.
            _tractorRayNode.RelativeScale = new Microsoft.Xna.Framework.Vector3(1f,1f, -ray.Distance);

            _tractorRayNode.GetEntity("tractorRay").IsVisible = true;
            _tractorConeNode.GetEntity("tractorCone").IsVisible = true;

            foreach (var renderableMesh in ((BasicEntity)_tractorRayNode.GetEntity("tractorRay")).RenderableMeshEntities)
            {
                foreach (var param in renderableMesh[0].Settings[0].Parameters)
                {
                    // The texture repeats once per 2 units of length, so a 10-unit ray gets a
                    // UVTile of 5.
                    if (param.Parameter.Parameter.Name == "UVTile")
                        param.Value = ray.Distance / 2f;
                }
            }

            // Every launch adds a π/8 (22.5°) roll to the cone, so the cone spins while the ray is
            // drawn.
            _tractorConeNode.RelativeRotation *= Microsoft.Xna.Framework.Quaternion.CreateFromYawPitchRoll(0, 0, MathHelper.PiOver2 * 0.25f);

            // The hit particle is attached only when the node has no entity. Repeated launches
            // reuse it until StandBy detaches it.
            if (_tractorHitNode.Entities.Count == 0)
            {
                _tractorHitNode.AttachEntity(_construct.XnaEngineConstruct.CreateParticle(_tractorParticle));
                _hasParticles = true;
            }

            if (_tractorHitNode.Parent == null)
                NodeBody.AttachChild(_tractorHitNode);

            // This moves the hit particle to the world-space contact point.
            _tractorHitNode.WorldTranslation = Converter.ToXna(ray.ContactPoint);

        }

        public void StandBy(float timeStep)
        {
            // The particle is removed on the first call after the timer has reached the duration.
            // With a duration of 1 and StandBy(1f), the first call raises the timer from 0 to 1,
            // and the second call detaches it. The ray and cone are hidden on every call.
            if (_hasParticles)
            {
                if (_elapsedTime >= _particleDuration)
                {
                    _tractorHitNode.DetachAllEntities();
                    _elapsedTime = 0f;
                    _hasParticles = false;
                }
                _elapsedTime += timeStep;
            }
            
            _tractorConeNode.GetEntity("tractorCone").IsVisible = false;
            _tractorRayNode.GetEntity("tractorRay").IsVisible = false;
        }

        public override string TargetName
        {
            get { return this.Name; }
        }

        /// <summary>
        /// This is polled each step until it returns true. While destruction is running, it returns
        /// false.
        /// </summary>
        public override bool Destroy(float timeStep)
        {
            if (_destructionTime == 0f)
            {
                // The first call attaches the explosion and the two destruction effects to the
                // body.
                NodeBody.AttachEntity(_construct.XnaEngineConstruct.CreateParticle(_explodeParticle));
                NodeBody.AttachEntity(_construct.XnaEngineConstruct.CreateParticle(_destructionParticle1));
                NodeBody.AttachEntity(_construct.XnaEngineConstruct.CreateParticle(_destructionParticle2));
            }
            else if (_destructionTime >= _particleDuration)
            {
                // Scene teardown happens immediately. The physics actors and the actuator
                // registration are removed through the physics dispatcher's Schedule, so that work
                // runs when the dispatcher executes it rather than inside this call.
                NodeObject.DetachAllControllers(true);
                NodeObject.DetachAllEntities(true);
                NodeObject.DeleteAllChildren(true);
                _scene.RootNode.DetachChild(NodeObject);
                _world.Base.Dispatcher.Schedule(() =>
                {
                    _rightWheel.Destroy();
                    _leftWheel.Destroy();
                    _forwardHelix.Destroy();
                    _rearHelix.Destroy();
                    _body.Destroy();
                    _world.Base.RemoveActuator(this);
                });
                // Resets the destruction timer.
                _destructionTime = 0f;
                return true;
            }

            // Each call adds its step length. With a duration of 0.5 and steps of 0.1, the call
            // that finds the total at 0.5 returns true, give or take one step from float rounding.
            _destructionTime += timeStep;
            return false;
        }
    }
}
