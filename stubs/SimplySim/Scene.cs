// Stand-in for the SimplySim engine's scene graph. Nodes keep real relative and world poses;
// entities, lights, cameras, the sky and the camera controller only hold what they are given,
// since nothing is drawn.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SimplySim.Xna.Engine.Controllers;
using SimplySim.Xna.Engine.Entities;
using SimplySim.Xna.Engine.Lights;
using SimplySim.Xna.Engine.Resources;

namespace SimplySim.Xna.Engine.Controllers
{
    public abstract class Controller
    {
        private SimplySim.Xna.Engine.Scene.SceneNode _node;

        internal SimplySim.Xna.Engine.Scene.SceneNode Node
        {
            get { return _node; }
            set { _node = value; }
        }
    }
}

namespace SimplySim.Xna.Engine.Scene
{
    public class SceneNode
    {
        private string _name;
        private SceneNode _parent;
        private List<SceneNode> _children = new List<SceneNode>();
        private List<Entity> _entities = new List<Entity>();
        private List<Controller> _controllers = new List<Controller>();
        private Vector3 _translation;
        private Quaternion _rotation = Quaternion.Identity;
        private Vector3 _scale = new Vector3(1, 1, 1);
        private Vector3 _worldScale = new Vector3(1, 1, 1);

        public SceneNode() : this(null)
        {
        }

        public SceneNode(string name)
        {
            _name = name;
        }

        public SceneNode Parent
        {
            get { return _parent; }
        }

        public List<SceneNode> Children
        {
            get { return _children; }
        }

        public List<Entity> Entities
        {
            get { return _entities; }
        }

        public Vector3 RelativeTranslation
        {
            get { return _translation; }
            set { _translation = value; }
        }

        public Quaternion RelativeRotation
        {
            get { return _rotation; }
            set { _rotation = value; }
        }

        /// <summary>
        /// Kept for show: poses are rigid.
        /// </summary>
        public Vector3 RelativeScale
        {
            get { return _scale; }
            set { _scale = value; }
        }

        public Vector3 WorldScale
        {
            get { return _worldScale; }
            set { _worldScale = value; }
        }

        public Vector3 WorldTranslation
        {
            get { return _parent == null ? _translation : _parent.WorldTranslation + Vector3.Transform(_translation, _parent.WorldRotation); }
            set { _translation = _parent == null ? value : Vector3.Transform(value - _parent.WorldTranslation, Quaternion.Conjugate(_parent.WorldRotation)); }
        }

        public Quaternion WorldRotation
        {
            get { return _parent == null ? _rotation : _parent.WorldRotation * _rotation; }
            set { _rotation = _parent == null ? value : Quaternion.Conjugate(_parent.WorldRotation) * value; }
        }

        /// <summary>
        /// Takes the rotation and translation of an XNA world matrix.
        /// </summary>
        public Matrix WorldPose
        {
            set
            {
                WorldRotation = Quaternion.CreateFromRotationMatrix(value);
                WorldTranslation = new Vector3(value.M41, value.M42, value.M43);
            }
        }

        public SceneNode CreateChildSceneNode()
        {
            return CreateChildSceneNode(null);
        }

        public SceneNode CreateChildSceneNode(string name)
        {
            SceneNode child = new SceneNode(name);
            AttachChild(child);
            return child;
        }

        public void AttachChild(SceneNode child)
        {
            if (child._parent != null)
                child._parent.DetachChild(child);
            child._parent = this;
            _children.Add(child);
        }

        public void DetachChild(SceneNode child)
        {
            if (_children.Remove(child))
                child._parent = null;
        }

        public SceneNode GetChild(string name)
        {
            return _children.Find(c => c._name == name);
        }

        public void DeleteAllChildren(bool recursive)
        {
            foreach (SceneNode child in _children.ToArray())
            {
                if (recursive)
                    child.DeleteAllChildren(true);
                DetachChild(child);
            }
        }

        public void AttachEntity(Entity entity)
        {
            _entities.Add(entity);
        }

        public Entity GetEntity(string name)
        {
            return _entities.Find(e => e.Name == name);
        }

        public void DetachAllEntities()
        {
            DetachAllEntities(false);
        }

        public void DetachAllEntities(bool recursive)
        {
            _entities.Clear();
            if (recursive)
            {
                foreach (SceneNode child in _children)
                    child.DetachAllEntities(true);
            }
        }

        public void AttachController(Controller controller)
        {
            controller.Node = this;
            _controllers.Add(controller);
        }

        public void DetachAllControllers(bool recursive)
        {
            foreach (Controller controller in _controllers)
                controller.Node = null;
            _controllers.Clear();
            if (recursive)
            {
                foreach (SceneNode child in _children)
                    child.DetachAllControllers(true);
            }
        }
    }

    public class SceneManager
    {
        private string _name;
        private SceneNode _rootNode = new SceneNode("Root");
        private bool _enabled;
        private SimplySim.Xna.Engine.Config.ShadowsConfig.ShadowType _shadowType;
        private float _dayTime;

        public SceneManager(string name)
        {
            _name = name;
        }

        public SceneNode RootNode
        {
            get { return _rootNode; }
        }

        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        public SimplySim.Xna.Engine.Config.ShadowsConfig.ShadowType ShadowType
        {
            get { return _shadowType; }
            set { _shadowType = value; }
        }

        /// <summary>
        /// The time of day as a fraction of a day, kept in [0, 1).
        /// </summary>
        public float DayTime
        {
            get { return _dayTime; }
            set { _dayTime = value - (float)System.Math.Floor(value); }
        }
    }
}

namespace SimplySim.Xna.Engine.Scene.Controllers
{
    public class DefaultThirdPersonController : Controller
    {
        private EngineViewport _viewport;
        private SimplySim.Xna.Engine.Scene.SceneNode _target;
        private float _pan;
        private float _tilt;
        private float _d;

        public DefaultThirdPersonController(EngineViewport viewport, SimplySim.Xna.Engine.Scene.SceneNode target, float pan, float tilt, float d)
        {
            _viewport = viewport;
            _target = target;
            _pan = pan;
            _tilt = tilt;
            _d = d;
        }

        public SimplySim.Xna.Engine.Scene.SceneNode Target
        {
            get { return _target; }
            set { _target = value; }
        }

        public float Pan
        {
            get { return _pan; }
            set { _pan = value; }
        }

        /// <summary>
        /// The camera's distance to its target.
        /// </summary>
        public float D
        {
            get { return _d; }
            set { _d = value; }
        }
    }
}

namespace SimplySim.Xna.Engine.Config
{
    public static class ShadowsConfig
    {
        public enum ShadowType
        {
            None,
            Simple,
            HighDepth
        }
    }
}

namespace SimplySim.Xna.Engine.Entities
{
    public abstract class Entity
    {
        private string _name;
        private bool _isVisible = true;

        protected Entity(string name)
        {
            _name = name;
        }

        internal string Name
        {
            get { return _name; }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set { _isVisible = value; }
        }
    }

    /// <summary>
    /// A mesh entity. No mesh is loaded, so it has no renderable parts.
    /// </summary>
    public class BasicEntity : Entity
    {
        private string _asset;
        private List<RenderableMeshEntity[]> _renderableMeshEntities = new List<RenderableMeshEntity[]>();

        public BasicEntity(string name, string asset) : base(name)
        {
            _asset = asset;
        }

        public List<RenderableMeshEntity[]> RenderableMeshEntities
        {
            get { return _renderableMeshEntities; }
        }
    }

    public class ParticleEntity : Entity
    {
        private SimplySim.DataModel.SimplyParticle _particle;

        public ParticleEntity(SimplySim.DataModel.SimplyParticle particle) : base(particle.Name)
        {
            _particle = particle;
        }
    }

    public class DynamicSkyBox : Entity
    {
        private string[] _textures;
        private SkyLight _light = new SkyLight();
        private float _timeAdvance;
        private bool _additive;
        private Color _cloudsColor;

        public DynamicSkyBox(string gradients, string clouds, string night) : base("DynamicSkyBox")
        {
            _textures = new string[] { gradients, clouds, night };
        }

        public SkyLight Light
        {
            get { return _light; }
        }

        public float TimeAdvance
        {
            get { return _timeAdvance; }
            set { _timeAdvance = value; }
        }

        public bool Additive
        {
            get { return _additive; }
            set { _additive = value; }
        }

        public Color CloudsColor
        {
            get { return _cloudsColor; }
            set { _cloudsColor = value; }
        }
    }
}

namespace SimplySim.Xna.Engine.Lights
{
    public class DirectionalLight : Entity
    {
        private Vector3 _relativeDirection;
        private Color _color;

        public DirectionalLight(string name) : base(name)
        {
        }

        public Vector3 RelativeDirection
        {
            get { return _relativeDirection; }
            set { _relativeDirection = value; }
        }

        public Color Color
        {
            get { return _color; }
            set { _color = value; }
        }
    }

    public class SkyLight
    {
        private Vector2 _intensity;
        private bool _staticShadowMap;
        private Color _color;

        public Vector2 Intensity
        {
            get { return _intensity; }
            set { _intensity = value; }
        }

        public bool StaticShadowMap
        {
            get { return _staticShadowMap; }
            set { _staticShadowMap = value; }
        }

        public Color Color
        {
            get { return _color; }
            set { _color = value; }
        }
    }
}

namespace SimplySim.Xna.Engine.Cameras
{
    public class PerspectiveCamera : Entity
    {
        private float _nearPlane;
        private float _farPlane;
        private float _fieldOfView;

        public PerspectiveCamera(string name, float nearPlane, float farPlane, float fieldOfView) : base(name)
        {
            _nearPlane = nearPlane;
            _farPlane = farPlane;
            _fieldOfView = fieldOfView;
        }
    }
}

namespace SimplySim.Xna.Engine.Resources
{
    public class RenderableMeshEntity
    {
        private List<MaterialSettings> _settings = new List<MaterialSettings>();

        public List<MaterialSettings> Settings
        {
            get { return _settings; }
        }
    }

    public class MaterialSettings
    {
        private List<MaterialParameterValue> _parameters = new List<MaterialParameterValue>();

        public List<MaterialParameterValue> Parameters
        {
            get { return _parameters; }
        }
    }

    public class MaterialParameterValue
    {
        private MaterialParameter _parameter = null;
        private object _value;

        public MaterialParameter Parameter
        {
            get { return _parameter; }
        }

        public object Value
        {
            get { return _value; }
            set { _value = value; }
        }
    }

    public class MaterialParameter
    {
        private EffectParameter _parameter = null;

        public EffectParameter Parameter
        {
            get { return _parameter; }
        }
    }
}
