// Stand-in for the SimplySim physics layer (PhysX in the real engine): a plain rigid-body world
// with spheres and planes, no gravity and no contacts, and ray casts against them.
using System;
using System.Collections.Generic;
using SimplySim.Maths;
using SimplySim.Threading;

namespace SimplySim.Dynamics
{
    /// <summary>
    /// Something the world updates once a step, before it integrates the bodies.
    /// </summary>
    public interface IActuator
    {
        string Name { get; }
        void Update(float timeStep);
    }

    public interface IActor
    {
        string Name { get; }
    }

    public interface IDynamicActor : IActor
    {
        TransformMatrix WorldPose { get; }
        Vector3 LocalAngularVelocity { get; }
        Vector3 GlobalAngularVelocity { get; set; }
        Vector3 GlobalLinearVelocity { get; set; }
        Vector3 GlobalCenterOfMass { get; set; }
        void AddLocalForce(Vector3 force);
        void AddLocalTorque(Vector3 torque);
        void Destroy();
    }

    public class RayDesc
    {
        private Vector3 _origin;
        private Vector3 _direction;

        public Vector3 Origin
        {
            get { return _origin; }
            set { _origin = value; }
        }

        public Vector3 Direction
        {
            get { return _direction; }
            set { _direction = value; }
        }
    }

    public class RayHit
    {
        private float _distance;
        private Vector3 _contactPoint;
        private IActor _actor;

        public float Distance
        {
            get { return _distance; }
            set { _distance = value; }
        }

        public Vector3 ContactPoint
        {
            get { return _contactPoint; }
            set { _contactPoint = value; }
        }

        public IActor Actor
        {
            get { return _actor; }
            set { _actor = value; }
        }
    }

    public class WorldDesc
    {
        private Vector3 _minBounds;
        private Vector3 _maxBounds;
        private Vector3 _gravity;
        private int _fps;

        public Vector3 MinBounds
        {
            get { return _minBounds; }
            set { _minBounds = value; }
        }

        public Vector3 MaxBounds
        {
            get { return _maxBounds; }
            set { _maxBounds = value; }
        }

        public Vector3 Gravity
        {
            get { return _gravity; }
            set { _gravity = value; }
        }

        public int FPS
        {
            get { return _fps; }
            set { _fps = value; }
        }
    }

    public abstract class ShapeDesc
    {
    }

    public class PlaneShapeDesc : ShapeDesc
    {
    }

    public class StaticActorDesc
    {
        private string _name;
        private bool _collisionNotification;
        private List<ShapeDesc> _shapes = new List<ShapeDesc>();

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public bool CollisionNotification
        {
            get { return _collisionNotification; }
            set { _collisionNotification = value; }
        }

        public void AddShape(ShapeDesc shape)
        {
            _shapes.Add(shape);
        }

        internal List<ShapeDesc> Shapes
        {
            get { return _shapes; }
        }
    }

    public enum CombineMode
    {
        Average,
        Min,
        Multiply,
        Max
    }

    public class MaterialDesc
    {
        private CombineMode _combineMode;
        private float _dynamicFriction;
        private float _staticFriction;
        private string _name;
        private float _elasticity;

        public CombineMode CombineMode
        {
            get { return _combineMode; }
            set { _combineMode = value; }
        }

        public float DynamicFriction
        {
            get { return _dynamicFriction; }
            set { _dynamicFriction = value; }
        }

        public float StaticFriction
        {
            get { return _staticFriction; }
            set { _staticFriction = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public float Elasticity
        {
            get { return _elasticity; }
            set { _elasticity = value; }
        }
    }

    /// <summary>
    /// Spins its actor about the actor's local Z at TargetVelocity.
    /// </summary>
    public class DriveJoint
    {
        private float _targetVelocity;

        public float TargetVelocity
        {
            get { return _targetVelocity; }
            set { _targetVelocity = value; }
        }
    }
}

namespace SimplySim.Dynamics.PhysX
{
    using XnaQuaternion = Microsoft.Xna.Framework.Quaternion;

    public class PhysXWorld
    {
        private WorldDesc _desc;
        private Dispatcher _dispatcher = new Dispatcher();
        private List<IActuator> _actuators = new List<IActuator>();
        private List<DynamicActor> _bodies = new List<DynamicActor>();
        private List<StaticActor> _statics = new List<StaticActor>();
        private List<MaterialDesc> _materials = new List<MaterialDesc>();

        public PhysXWorld(WorldDesc desc)
        {
            _desc = desc;
        }

        public Dispatcher Dispatcher
        {
            get { return _dispatcher; }
        }

        internal int FPS
        {
            get { return _desc.FPS; }
        }

        public void AddActuator(IActuator actuator)
        {
            _actuators.Add(actuator);
        }

        public void RemoveActuator(IActuator actuator)
        {
            _actuators.Remove(actuator);
        }

        public void AddMaterial(MaterialDesc material)
        {
            // Materials are only stored here and no body or contact ever reads them, so their
            // friction, elasticity and combine mode change nothing, unlike PhysX, which applies a
            // material's friction and restitution when shapes touch.
            _materials.Add(material);
        }

        internal StaticActor AddStaticActor(StaticActorDesc desc)
        {
            StaticActor actor = new StaticActor(desc.Name, desc.Shapes.Exists(s => s is PlaneShapeDesc));
            _statics.Add(actor);
            return actor;
        }

        internal DynamicActor AddBody(string name, Vector3 position, XnaQuaternion rotation, float mass, float radius, float linearDamping, float angularDamping)
        {
            DynamicActor body = new DynamicActor(this, name, null, position, rotation);
            body.SetMass(mass, radius, linearDamping, angularDamping);
            _bodies.Add(body);
            return body;
        }

        internal void RemoveBody(DynamicActor body)
        {
            _bodies.Remove(body);
        }

        /// <summary>
        /// One step: scheduled work, actuators, then integration of the bodies.
        /// </summary>
        internal void Step(float timeStep)
        {
            _dispatcher.RunQueued();
            foreach (IActuator actuator in _actuators.ToArray())
                actuator.Update(timeStep);
            foreach (DynamicActor body in _bodies)
                body.Integrate(timeStep, _desc.MinBounds, _desc.MaxBounds);
        }

        /// <summary>
        /// The nearest hit among the planes and the bodies' spheres, or null. A sphere that holds
        /// the ray's origin is skipped.
        /// </summary>
        public RayHit RayCastClosest(RayDesc ray)
        {
            Vector3 direction = ray.Direction.Unit;
            RayHit best = null;
            foreach (StaticActor plane in _statics)
            {
                if (!plane.IsPlane || plane.Pose == null)
                    continue;
                TransformMatrix pose = plane.Pose();
                Vector3 normal = pose.M * Vector3.UnitY;
                float facing = Vector3.Dot(direction, normal);
                if (Math.Abs(facing) < 1e-6f)
                    continue;
                best = Closer(best, Vector3.Dot(pose.t - ray.Origin, normal) / facing, ray.Origin, direction, plane);
            }
            foreach (DynamicActor body in _bodies)
            {
                Vector3 offset = ray.Origin - body.GlobalCenterOfMass;
                float c = Vector3.Dot(offset, offset) - body.Radius * body.Radius;
                if (body.Radius <= 0 || c <= 0)
                    continue;
                float b = Vector3.Dot(offset, direction);
                float discriminant = b * b - c;
                if (discriminant >= 0)
                    best = Closer(best, -b - (float)Math.Sqrt(discriminant), ray.Origin, direction, body);
            }
            return best;
        }

        private static RayHit Closer(RayHit best, float distance, Vector3 origin, Vector3 direction, IActor actor)
        {
            if (distance <= 0 || (best != null && best.Distance <= distance))
                return best;
            RayHit hit = new RayHit();
            hit.Distance = distance;
            hit.ContactPoint = origin + direction * distance;
            hit.Actor = actor;
            return hit;
        }
    }

    /// <summary>
    /// A static actor; a plane runs through its pose's position, with normal M * UnitY.
    /// </summary>
    internal class StaticActor : IActor
    {
        private string _name;
        private bool _isPlane;
        private Func<TransformMatrix> _pose;

        public StaticActor(string name, bool isPlane)
        {
            _name = name;
            _isPlane = isPlane;
        }

        public string Name
        {
            get { return _name; }
        }

        public bool IsPlane
        {
            get { return _isPlane; }
        }

        public Func<TransformMatrix> Pose
        {
            get { return _pose; }
            set { _pose = value; }
        }
    }

    /// <summary>
    /// A rigid body (a sphere), or a part fixed to one: a part's forces act on its body, and a
    /// drive joint spins it about its local Z.
    /// </summary>
    internal class DynamicActor : IDynamicActor
    {
        private PhysXWorld _world;
        private string _name;
        private DynamicActor _body;
        private Vector3 _localTranslation;
        private XnaQuaternion _localRotation;
        private DriveJoint _drive;
        private bool _destroyed;

        // Body state, used when this actor is a body.
        private Vector3 _position;
        private XnaQuaternion _rotation;
        private Vector3 _linearVelocity;
        private Vector3 _angularVelocity;
        private Vector3 _force;
        private Vector3 _torque;
        private float _mass = 1;
        private float _radius;
        private float _linearDamping;
        private float _angularDamping;

        public DynamicActor(PhysXWorld world, string name, DynamicActor body, Vector3 translation, XnaQuaternion rotation)
        {
            _world = world;
            _name = name;
            _body = body == null ? this : body;
            _localTranslation = body == null ? new Vector3() : translation;
            _localRotation = body == null ? XnaQuaternion.Identity : rotation;
            _position = translation;
            _rotation = rotation;
        }

        internal void SetMass(float mass, float radius, float linearDamping, float angularDamping)
        {
            _mass = mass;
            _radius = radius;
            _linearDamping = linearDamping;
            _angularDamping = angularDamping;
        }

        public string Name
        {
            get { return _name; }
        }

        internal float Radius
        {
            get { return _radius; }
        }

        internal DriveJoint Drive
        {
            set { _drive = value; }
        }

        internal XnaQuaternion WorldRotation
        {
            get { return _body._rotation * _localRotation; }
        }

        public TransformMatrix WorldPose
        {
            get { return new TransformMatrix(ToMatrix(WorldRotation), _body._position + Rotate(_body._rotation, _localTranslation)); }
        }

        public Vector3 LocalAngularVelocity
        {
            get
            {
                Vector3 spin = Rotate(XnaQuaternion.Conjugate(WorldRotation), _body._angularVelocity);
                if (_drive != null)
                    spin.Z += _drive.TargetVelocity;
                return spin;
            }
        }

        public Vector3 GlobalAngularVelocity
        {
            get { return _body._angularVelocity; }
            set { _body._angularVelocity = value; }
        }

        public Vector3 GlobalLinearVelocity
        {
            get { return _body._linearVelocity; }
            set { _body._linearVelocity = value; }
        }

        public Vector3 GlobalCenterOfMass
        {
            get { return _body._position; }
            set { _body._position = value; }
        }

        public void AddLocalForce(Vector3 force)
        {
            if (!_destroyed)
                _body._force += Rotate(WorldRotation, force);
        }

        public void AddLocalTorque(Vector3 torque)
        {
            if (!_destroyed)
                _body._torque += Rotate(WorldRotation, torque);
        }

        public void Destroy()
        {
            _destroyed = true;
            if (_body == this)
                _world.RemoveBody(this);
        }

        /// <summary>
        /// Forces and torques to velocities, with damping, then the pose; the centre stays its
        /// radius inside the world's bounds.
        /// </summary>
        internal void Integrate(float dt, Vector3 min, Vector3 max)
        {
            float inertia = 0.4f * _mass * Math.Max(_radius * _radius, 1e-6f);
            _linearVelocity = (_linearVelocity + _force * (dt / _mass)) * (1 / (1 + _linearDamping * dt));
            _angularVelocity = (_angularVelocity + _torque * (dt / inertia)) * (1 / (1 + _angularDamping * dt));
            _force = new Vector3();
            _torque = new Vector3();

            _position += _linearVelocity * dt;
            _position.X = Keep(_position.X, min.X + _radius, max.X - _radius, ref _linearVelocity.X);
            _position.Y = Keep(_position.Y, min.Y + _radius, max.Y - _radius, ref _linearVelocity.Y);
            _position.Z = Keep(_position.Z, min.Z + _radius, max.Z - _radius, ref _linearVelocity.Z);

            float speed = _angularVelocity.Length;
            if (speed > 0)
            {
                Vector3 axis = _angularVelocity * (1 / speed);
                _rotation = XnaQuaternion.Normalize(XnaQuaternion.CreateFromAxisAngle(new Microsoft.Xna.Framework.Vector3(axis.X, axis.Y, axis.Z), speed * dt) * _rotation);
            }
        }

        private static float Keep(float value, float low, float high, ref float velocity)
        {
            if (value >= low && value <= high)
                return value;
            velocity = 0;
            return value < low ? low : high;
        }

        internal static Vector3 Rotate(XnaQuaternion rotation, Vector3 v)
        {
            Microsoft.Xna.Framework.Vector3 r = Microsoft.Xna.Framework.Vector3.Transform(new Microsoft.Xna.Framework.Vector3(v.X, v.Y, v.Z), rotation);
            return new Vector3(r.X, r.Y, r.Z);
        }

        internal static Matrix ToMatrix(XnaQuaternion q)
        {
            return new Matrix(1 - 2 * (q.Y * q.Y + q.Z * q.Z), 2 * (q.X * q.Y - q.Z * q.W), 2 * (q.X * q.Z + q.Y * q.W),
                              2 * (q.X * q.Y + q.Z * q.W), 1 - 2 * (q.X * q.X + q.Z * q.Z), 2 * (q.Y * q.Z - q.X * q.W),
                              2 * (q.X * q.Z - q.Y * q.W), 2 * (q.Y * q.Z + q.X * q.W), 1 - 2 * (q.X * q.X + q.Y * q.Y));
        }
    }
}
