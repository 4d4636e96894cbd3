/*
 * Sets up and runs a networked arena simulation on the SimplySim engine. The constructor opens a
 * 1024x768 window with a default viewport, keeps the network session and training flag, and loads
 * an AI script's text from a file. The overridden CreateScene then builds a PhysX world, a light,
 * a camera with a third-person controller, a sky box, and six static planes enclosing the arena.
 * It hands world, scene, factory, session, controller and script to an ObjectManager, which
 * populates the arena only after all of that exists.
 */
using System;
using Microsoft.Xna.Framework;
using SimplySim.Xna.Engine;
using SimplySim.Simulation.Engine;
using Microsoft.Xna.Framework.Graphics;
using System.IO;
using SimplySim.Dynamics;
using SimplySim.Xna.Engine.Cameras;
using SimplySim.Xna.Engine.Entities;
using SimplySim.Xna.Engine.Lights;
using SimplySim.Xna.Engine.Scene;
using SimplySim.Xna.Engine.Config;
using SimplySim.Xna.Engine.Scene.Controllers;
using Microsoft.Xna.Framework.Input;
using PridaBex;
using SimplySim.Dynamics.PhysX;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Net;
using Construction = PridaBex.Construction;


namespace TestSimulation
{
    public class Simulation : SimplySim.Simulation.Engine.Application
    {
        /// <summary>
        /// Window created in the constructor; CreateScene adds the camera's viewport to it, so it
        /// must exist before CreateScene runs.
        /// </summary>
        EngineWindow _mainWindow;
        PhysicsWorld _world;
        EngineViewport _viewport;
        SceneManager _scene;
        ObjectManager _objectManager;
        NetworkSession _network;
        /// <summary>
        /// Full text of the AI script file, or an empty string if reading failed.
        /// </summary>
        String _AI_Script;
        bool _isTraining;

        public Simulation(NetworkSession session, String path, bool isTraining)
        {

            _mainWindow = CreateWindow(new Window(1024, 768, "SimplySim - NanoBattle"));
            _viewport = _mainWindow.AddViewport("Default", 1, 1, 0, 0, true, false);
            _network = session;
            // lectureFichier never returns null here: it yields the file text or "" on any error.
            _AI_Script = lectureFichier(path);
            _isTraining = isTraining;
        }

        public void Run()
        {
            // Prints the working directory, against which a relative script path given to the
            // constructor was resolved.
            Console.WriteLine(System.Environment.CurrentDirectory);
            base.Run();
        }

        public String lectureFichier(String fichier)
        {
            // Starting empty means any failure below returns "" rather than null.
            String aRetourner = "";
            try
            {
                TextReader reader = new StreamReader(fichier);
                aRetourner = reader.ReadToEnd();
                reader.Close();

            }
            catch (Exception e)
            {
                // Any exception, such as a missing file, is only logged and swallowed, so the
                // caller receives "".
                Console.WriteLine(e);
            }
            return aRetourner;
        }

        public override void CreateScene()
        {
            // The X and Z bounds span -40 to 40, matching the wall planes placed at ±40 below.
            WorldDesc createDesc = new WorldDesc()
            {
                MinBounds = new SimplySim.Maths.Vector3(-40, 0, -40),
                MaxBounds = new SimplySim.Maths.Vector3(40, 4, 40),
                Gravity = new SimplySim.Maths.Vector3(0, -100, 0),
                FPS = 60
            };

            _world = new PhysicsWorld("World", new PhysXWorld(createDesc));

            // The world is registered with the application before it is enabled and before any
            // actors are added to it.
            AddWorld(_world);

            _world.Enabled = true;

            // The factory shares DefaultContentProvider with the scene manager created next.
            Construction bodiesFactory = new Construction(DefaultContentProvider);

            _scene = CreateSceneManager("NanoBattle", DefaultContentProvider);



            _scene.ShadowType = ShadowsConfig.ShadowType.HighDepth;

            DirectionalLight light = new DirectionalLight("DirectionalLight");
            light.RelativeDirection = new Vector3(0, -1, -1);
            light.Color = Color.White;

            _scene.RootNode.CreateChildSceneNode("Light").AttachEntity(light);


            PerspectiveCamera camera = new PerspectiveCamera("Main Camera", 0.1f, 1024, MathHelper.Pi / 4);

            SceneNode childCam = _scene.RootNode.CreateChildSceneNode("Camera");
            childCam.AttachEntity(camera);
            // The camera node starts at height 40, the same height as the ceiling plane.
            childCam.RelativeTranslation = new Vector3(-20, 40, 0);

            // A second viewport, bound to this camera, is added alongside the "Default" one from
            // the constructor.
            EngineViewport viewport = _mainWindow.AddViewport("Main Viewport", 1, 1, 0, 0, true, false, camera);
            _scene.Enabled = true;

            // The same controller is attached to the camera node and passed to ObjectManager
            // below.
            DefaultThirdPersonController cameraController = new DefaultThirdPersonController(viewport, new SceneNode(), MathHelper.Pi, MathHelper.Pi / 4, 100);
            childCam.AttachController(cameraController);

            // Constructed only after the world, factory, scene and camera controller exist,
            // because it receives all of them.
            _objectManager = new ObjectManager(_world, bodiesFactory, _scene, _network, cameraController, _AI_Script, _isTraining);

            DynamicSkyBox sky = new DynamicSkyBox("Skybox/Gradients", "Skybox/Clouds", "Skybox/Night");
            // The sky's own light is zeroed here and given a transparent black color below.
            sky.Light.Intensity = new Vector2(0f, 0f);
            Console.WriteLine(sky.TimeAdvance);
            
            sky.Light.StaticShadowMap = false;
            sky.Additive = true;
            sky.CloudsColor = Color.White;
            sky.Light.Color = new Color(0, 0, 0, 0);
            _scene.RootNode.CreateChildSceneNode().AttachEntity(sky);

            //Day Night Cycle
            _scene.DayTime = 500f/1000f;

            //Plateau
            float Xa = 40 * 2;
            // Xa is 80, twice the 40 half-width, so the scale spans the whole -40..40 floor; Ya is
            // the floor's thickness.
            float Ya = 5;
            Vector3 scaleSol = new Vector3();

            scaleSol.X = Xa;
            scaleSol.Y = Ya;
            scaleSol.Z = Xa;

            //Sol 1
            StaticActorDesc sol = new StaticActorDesc()
            {
                Name = "HorizontalPlane1",
                CollisionNotification = true,
            };
            // Each of the six planes uses a default PlaneShapeDesc; position and orientation come
            // only from its scene node.
            sol.AddShape(new PlaneShapeDesc());

            SceneNode solNode = _scene.RootNode.CreateChildSceneNode();
            solNode.AttachController(_world.AddActor(sol));
            // Only the floor receives a visible entity; the ceiling and four walls are
            // collision-only.
            solNode.AttachEntity(new BasicEntity("HorizontalPlane", "Ressources/Cube"));

            solNode.WorldScale = scaleSol;

            Vector3 translation = new Vector3();

            translation.X = 0;
            // With Ya = 5 the node sits at y = -2.5, half the floor thickness below zero.
            translation.Y = 0 - Ya / 2;
            translation.Z = 0;

            solNode.WorldTranslation = translation;

            //Sol 2
            StaticActorDesc sol2 = new StaticActorDesc()
            {
                Name = "HorizontalPlane2",
                CollisionNotification = true,
            };
            sol2.AddShape(new PlaneShapeDesc());

            SceneNode solNode2 = _scene.RootNode.CreateChildSceneNode();
            solNode2.AttachController(_world.AddActor(sol2));

            // A half-turn about X turns the plane upside down before it is lifted to y = 40 to
            // serve as the ceiling.
            solNode2.WorldRotation = Quaternion.CreateFromAxisAngle(Vector3.UnitX, MathHelper.Pi);
            solNode2.WorldTranslation = new Vector3(0, 40, 0);

            solNode2.WorldScale = scaleSol;

            //Mur 1
            StaticActorDesc sol3 = new StaticActorDesc()
            {
                Name = "VerticalPlane1",
                CollisionNotification = true,
            };
            sol3.AddShape(new PlaneShapeDesc());

            SceneNode solNode3 = _scene.RootNode.CreateChildSceneNode();
            solNode3.AttachController(_world.AddActor(sol3));

            // This wall and the next sit at x = 40 and x = -40, each rotated a quarter-turn about
            // opposite Z directions.
            solNode3.WorldTranslation = new Vector3(40, 0, 0);
            solNode3.WorldRotation = Quaternion.CreateFromAxisAngle(Vector3.UnitZ, MathHelper.PiOver2);

            solNode3.WorldScale = scaleSol;

            //Mur 2
            StaticActorDesc sol4 = new StaticActorDesc()
            {
                Name = "VerticalPlane2",
                CollisionNotification = true,
            };
            sol4.AddShape(new PlaneShapeDesc());

            SceneNode solNode4 = _scene.RootNode.CreateChildSceneNode();
            solNode4.AttachController(_world.AddActor(sol4));

            solNode4.WorldTranslation = new Vector3(-40, 0, 0);
            solNode4.WorldRotation = Quaternion.CreateFromAxisAngle(-Vector3.UnitZ, MathHelper.PiOver2);

            solNode4.WorldScale = scaleSol;

            //Mur 3
            StaticActorDesc sol5 = new StaticActorDesc()
            {
                Name = "VerticalPlane3",
                CollisionNotification = true,
            };
            sol5.AddShape(new PlaneShapeDesc());

            SceneNode solNode5 = _scene.RootNode.CreateChildSceneNode();
            solNode5.AttachController(_world.AddActor(sol5));

            // This wall and the last one sit at z = 40 and z = -40, each rotated a quarter-turn
            // about opposite X directions.
            solNode5.WorldTranslation = new Vector3(0, 0, 40);
            solNode5.WorldRotation = Quaternion.CreateFromAxisAngle(-Vector3.UnitX, MathHelper.PiOver2);

            solNode5.WorldScale = scaleSol;

            //Mur 4
            StaticActorDesc sol6 = new StaticActorDesc()
            {
                Name = "VerticalPlane4",
                CollisionNotification = true,
            };
            sol6.AddShape(new PlaneShapeDesc());

            SceneNode solNode6 = _scene.RootNode.CreateChildSceneNode();
            solNode6.AttachController(_world.AddActor(sol6));

            solNode6.WorldRotation = Quaternion.CreateFromAxisAngle(Vector3.UnitX, MathHelper.PiOver2);
            solNode6.WorldTranslation = new Vector3(0, 0, -40);

            solNode6.WorldScale = scaleSol;

            //Apply a friction and an elasticity to our world
            MaterialDesc surfaceDesc = new MaterialDesc()
            {
                CombineMode = CombineMode.Average,
                DynamicFriction = 1.0f,
                StaticFriction = 1.0f,
                Name = "Surface",
                Elasticity = 0.1f
            };

            // The material is registered under the name "Surface" with the world's base after all
            // six planes exist.
            _world.Base.AddMaterial(surfaceDesc);

            // Runs last among the setup steps, so the arena, material, camera controller and
            // network session are all in place when objects are created.
            _objectManager.CreateAllObjects();

            // The scene was already enabled after the camera was set up; it is set again after
            // object creation.
            _scene.Enabled = true;
        }

    }
}
