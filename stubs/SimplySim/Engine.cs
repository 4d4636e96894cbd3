// Stand-in for the SimplySim engine's application, windows and content, with no renderer: the
// application builds its scene once, then steps its worlds in real time.
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using SimplySim.Dynamics;
using SimplySim.Xna.Engine.Cameras;
using SimplySim.Xna.Engine.Entities;
using SimplySim.Xna.Engine.Scene;

namespace SimplySim.Xna.Engine
{
    public class Window
    {
        private int _width;
        private int _height;
        private string _title;

        public Window(int width, int height, string title)
        {
            _width = width;
            _height = height;
            _title = title;
        }
    }

    public class EngineViewport
    {
        private string _name;
        private PerspectiveCamera _camera;

        public EngineViewport(string name, PerspectiveCamera camera)
        {
            _name = name;
            _camera = camera;
        }
    }

    public class EngineWindow
    {
        private Window _window;
        private List<EngineViewport> _viewports = new List<EngineViewport>();

        public EngineWindow(Window window)
        {
            _window = window;
        }

        public EngineViewport AddViewport(string name, float width, float height, float left, float top, bool enabled, bool overlay)
        {
            return AddViewport(name, width, height, left, top, enabled, overlay, null);
        }

        public EngineViewport AddViewport(string name, float width, float height, float left, float top, bool enabled, bool overlay, PerspectiveCamera camera)
        {
            EngineViewport viewport = new EngineViewport(name, camera);
            _viewports.Add(viewport);
            return viewport;
        }
    }

    public class ContentProvider
    {
        private string _rootDirectory = "Content";

        public string RootDirectory
        {
            get { return _rootDirectory; }
            set { _rootDirectory = value; }
        }
    }

    public class Construction
    {
        private ContentProvider _contentProvider;

        public Construction(ContentProvider contentProvider)
        {
            _contentProvider = contentProvider;
        }

        public ContentProvider ContentProvider
        {
            get { return _contentProvider; }
        }

        public Entity CreateParticle(SimplySim.DataModel.SimplyParticle particle)
        {
            return new ParticleEntity(particle);
        }
    }
}

namespace SimplySim.Simulation.Engine
{
    using SimplySim.Xna.Engine;

    public abstract class Application
    {
        private List<PhysicsWorld> _worlds = new List<PhysicsWorld>();
        private List<SceneManager> _sceneManagers = new List<SceneManager>();
        private List<EngineWindow> _windows = new List<EngineWindow>();
        private ContentProvider _defaultContentProvider = new ContentProvider();

        public ContentProvider DefaultContentProvider
        {
            get { return _defaultContentProvider; }
        }

        public List<PhysicsWorld> Worlds
        {
            get { return _worlds; }
        }

        public List<SceneManager> SceneManagers
        {
            get { return _sceneManagers; }
        }

        public EngineWindow CreateWindow(Window window)
        {
            EngineWindow engineWindow = new EngineWindow(window);
            _windows.Add(engineWindow);
            return engineWindow;
        }

        public void AddWorld(PhysicsWorld world)
        {
            _worlds.Add(world);
        }

        public SceneManager CreateSceneManager(string name, ContentProvider provider)
        {
            SceneManager scene = new SceneManager(name);
            _sceneManagers.Add(scene);
            return scene;
        }

        public abstract void CreateScene();

        /// <summary>
        /// One frame: each enabled world takes one step of 1 / FPS seconds.
        /// </summary>
        public void Step()
        {
            foreach (PhysicsWorld world in _worlds.ToArray())
            {
                if (world.Enabled)
                    world.Step();
            }
        }

        /// <summary>
        /// Builds the scene, then steps the worlds in real time until the process is stopped.
        /// </summary>
        public void Run()
        {
            CreateScene();
            Stopwatch clock = Stopwatch.StartNew();
            double next = 0;
            while (true)
            {
                Step();
                next += _worlds.Count > 0 ? 1.0 / _worlds[0].Base.FPS : 1.0 / 60;
                int wait = (int)((next - clock.Elapsed.TotalSeconds) * 1000);
                if (wait > 0)
                    Thread.Sleep(wait);
            }
        }
    }
}
