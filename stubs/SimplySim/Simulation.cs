// Stand-in for the SimplySim simulation layer: physics worlds bound to scene nodes, and complex
// objects (node trees with their actors and drive joints) built from DataModel files.
using System.Collections.Generic;
using SimplySim.DataModel;
using SimplySim.Dynamics;
using SimplySim.Dynamics.PhysX;
using SimplySim.Events;
using SimplySim.Maths;
using SimplySim.Xna.Engine.Controllers;
using SimplySim.Xna.Engine.Scene;

namespace SimplySim.Simulation.Engine
{
    /// <summary>
    /// An actor of a world, as a controller of the scene node it is attached to: a static actor
    /// is placed by its node, a body places its node.
    /// </summary>
    public class PhysicsActor : Controller
    {
        private string _id;
        private IActor _actor;
        private string _kind;

        internal PhysicsActor(string id, IActor actor, string kind)
        {
            _id = id;
            _actor = actor;
            _kind = kind;
        }

        public string Id
        {
            get { return _id; }
        }

        public IActor Actor
        {
            get { return _actor; }
        }

        internal string Kind
        {
            get { return _kind; }
        }
    }

    public class PhysicsJoint
    {
        private string _id;
        private object _joint;
        private string _kind;

        internal PhysicsJoint(string id, object joint, string kind)
        {
            _id = id;
            _joint = joint;
            _kind = kind;
        }

        public string Id
        {
            get { return _id; }
        }

        public object Joint
        {
            get { return _joint; }
        }

        internal string Kind
        {
            get { return _kind; }
        }
    }

    /// <summary>
    /// Accepts the actors of one kind: "ComplexObject" for the parts of a complex object.
    /// </summary>
    public class ActorEventFilter : EventFilter<PhysicsActor>
    {
        private string _kind;

        public ActorEventFilter(string kind)
        {
            _kind = kind;
        }

        public override bool Accepts(PhysicsActor item)
        {
            return item.Kind == _kind;
        }
    }

    /// <summary>
    /// Accepts the joints of one kind: "Drive" for drive joints.
    /// </summary>
    public class JointEventFilter : EventFilter<PhysicsJoint>
    {
        private string _kind;

        public JointEventFilter(string kind)
        {
            _kind = kind;
        }

        public override bool Accepts(PhysicsJoint item)
        {
            return item.Kind == _kind;
        }
    }

    public class PhysicsWorld
    {
        private string _name;
        private PhysXWorld _base;
        private bool _enabled;
        private List<PhysicsActor> _bodies = new List<PhysicsActor>();
        private FilteredEvent<PhysicsActor> _actorAddedFiltered = new FilteredEvent<PhysicsActor>();
        private FilteredEvent<PhysicsJoint> _jointAddedFiltered = new FilteredEvent<PhysicsJoint>();

        public PhysicsWorld(string name, PhysXWorld baseWorld)
        {
            _name = name;
            _base = baseWorld;
        }

        public PhysXWorld Base
        {
            get { return _base; }
        }

        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        public FilteredEvent<PhysicsActor> ActorAddedFiltered
        {
            get { return _actorAddedFiltered; }
        }

        public FilteredEvent<PhysicsJoint> JointAddedFiltered
        {
            get { return _jointAddedFiltered; }
        }

        /// <summary>
        /// Adds a static actor; attach the returned controller to the node that places it.
        /// </summary>
        public PhysicsActor AddActor(StaticActorDesc desc)
        {
            StaticActor actor = _base.AddStaticActor(desc);
            PhysicsActor physicsActor = new PhysicsActor(desc.Name, actor, "Static");
            actor.Pose = () => NodePose(physicsActor.Node);
            return physicsActor;
        }

        internal void AddBody(PhysicsActor body, SceneNode node)
        {
            node.AttachController(body);
            _bodies.Add(body);
            _actorAddedFiltered.Raise(this, body);
        }

        internal void AddJoint(PhysicsJoint joint)
        {
            _jointAddedFiltered.Raise(this, joint);
        }

        /// <summary>
        /// One step of the physics, then each body moves the node it drives.
        /// </summary>
        internal void Step()
        {
            _base.Step(1f / _base.FPS);
            foreach (PhysicsActor body in _bodies)
            {
                DynamicActor actor = (DynamicActor)body.Actor;
                if (body.Node == null)
                    continue;
                Vector3 position = actor.GlobalCenterOfMass;
                body.Node.WorldRotation = actor.WorldRotation;
                body.Node.WorldTranslation = new Microsoft.Xna.Framework.Vector3(position.X, position.Y, position.Z);
            }
        }

        private static TransformMatrix NodePose(SceneNode node)
        {
            if (node == null)
                return new TransformMatrix(Matrix.Identity, new Vector3());
            Microsoft.Xna.Framework.Vector3 position = node.WorldTranslation;
            return new TransformMatrix(DynamicActor.ToMatrix(node.WorldRotation), new Vector3(position.X, position.Y, position.Z));
        }
    }

    public class Construction
    {
        private SimplySim.Xna.Engine.Construction _xnaConstruction;

        public Construction(SimplySim.Xna.Engine.Construction xnaConstruction)
        {
            _xnaConstruction = xnaConstruction;
        }

        /// <summary>
        /// Builds the object's node tree under a new node named after it, at once. Its actors
        /// ("name.part") and drive joints ("name.joint") are made at the start of the next step,
        /// posed at their nodes as they are then.
        /// </summary>
        public SceneNode CreateComplexObject(PhysicsWorld world, ComplexObject complexObject, string name)
        {
            SceneNode root = new SceneNode(name);
            Dictionary<ComplexObjectNode, SceneNode> nodes = new Dictionary<ComplexObjectNode, SceneNode>();
            AddNode(root, complexObject.Root, nodes);
            world.Base.Dispatcher.Schedule(() =>
            {
                Dictionary<string, DynamicActor> actors = new Dictionary<string, DynamicActor>();
                AddActors(world, name, complexObject.Root, nodes, null, actors);
                foreach (ComplexObjectDrive drive in complexObject.Drives)
                {
                    DriveJoint joint = new DriveJoint();
                    actors[drive.Actor].Drive = joint;
                    world.AddJoint(new PhysicsJoint(name + "." + drive.Name, joint, "Drive"));
                }
            });
            return root;
        }

        private static void AddNode(SceneNode parent, ComplexObjectNode desc, Dictionary<ComplexObjectNode, SceneNode> nodes)
        {
            SceneNode node = parent.CreateChildSceneNode(desc.Name);
            node.RelativeTranslation = desc.Translation;
            node.RelativeRotation = desc.Rotation;
            nodes[desc] = node;
            foreach (ComplexObjectNode child in desc.Children)
                AddNode(node, child, nodes);
        }

        private static void AddActors(PhysicsWorld world, string name, ComplexObjectNode desc, Dictionary<ComplexObjectNode, SceneNode> nodes, DynamicActor body, Dictionary<string, DynamicActor> actors)
        {
            SceneNode node = nodes[desc];
            if (desc.Actor != null)
            {
                string id = name + "." + desc.Actor;
                Microsoft.Xna.Framework.Vector3 position = node.WorldTranslation;
                DynamicActor actor;
                if (body == null)
                {
                    actor = world.Base.AddBody(id, new Vector3(position.X, position.Y, position.Z), node.WorldRotation, desc.Mass, desc.Radius, desc.LinearDamping, desc.AngularDamping);
                    body = actor;
                }
                else
                {
                    // A part is fixed to its body where its node sits in the body's frame.
                    Microsoft.Xna.Framework.Quaternion inverse = Microsoft.Xna.Framework.Quaternion.Conjugate(body.WorldRotation);
                    Vector3 offset = DynamicActor.Rotate(inverse, new Vector3(position.X, position.Y, position.Z) - body.GlobalCenterOfMass);
                    actor = new DynamicActor(world.Base, id, body, offset, inverse * node.WorldRotation);
                }
                actors[desc.Actor] = actor;
                PhysicsActor physicsActor = new PhysicsActor(id, actor, "ComplexObject");
                if (actor == body)
                    world.AddBody(physicsActor, node);
                else
                    world.ActorAddedFiltered.Raise(world, physicsActor);
            }
            foreach (ComplexObjectNode child in desc.Children)
                AddActors(world, name, child, nodes, body, actors);
        }
    }
}
