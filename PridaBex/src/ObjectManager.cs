using System;
using System.Collections.Generic;
using System.Linq;


using SimplySim.Dynamics;
using SimplySim.Maths;
using SimplySim.Xna.Engine;
using SimplySim.Xna.Engine.Scene;
using SimplySim.Xna.Engine.Scene.Controllers;
using SimplySim.Simulation.Engine;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Input;
using SimplySim.Xna.Engine.Lights;


namespace PridaBex
{
    /// <summary>
    /// Objects queued for removal. Update calls Destroy with the step each time until it returns
    /// true, then drops the object from the queue.
    /// </summary>
    public interface IDestroyable
    {
        bool Destroy(float timeStep);
        string TargetName { get; }
    }

    /// <summary>
    /// Powers of two, so several commands fit in one int word; MakeNanoInputs tests each bit on its
    /// own.
    /// </summary>
    public enum Commande
    {
        NO_COMMANDE = 0,
        MOVE_FRONT = 1,
        MOVE_BACK = 2,
        MOVE_OFF = 4,
        TURN_RIGHT = 8,
        TURN_LEFT = 16,
        TURN_OFF = 32,
        SHOOT_ON = 64,
        SHOOT_OFF = 128,
    };

    /// <summary>
    /// Registered as an actuator in the constructor, so the world calls Update every step. The host
    /// runs the bot scripts and broadcasts their state; clients send command words and apply the
    /// state they receive.
    /// </summary>
    public class ObjectManager : IActuator
    {
        /// <summary>
        /// Keyed by bot Name, which is also what each gamer's Tag holds.
        /// </summary>
        Dictionary<string, MovingObject> _movingObjects;
        /// <summary>
        /// Bots already taken out of both dictionaries whose Destroy has not finished yet.
        /// </summary>
        List<IDestroyable> _pendingDestroyableObjects;
        /// <summary>
        /// Filled by TargetName; LaunchDestructionRay looks hit actors up here.
        /// </summary>
        Dictionary<string, MovingObject> _destroyableObjects;

        PhysicsWorld _world;
        Construction _construct;
        SceneManager _scene;
        NetworkSession _session;
        PacketWriter _packetWriter = new PacketWriter();
        PacketReader _packetReader = new PacketReader();

        /// <summary>
        /// Spawn slot i is _positions[i] with heading _rotations[i] in radians. Slots go by join
        /// order, so at most four bots join.
        /// </summary>
        Vector3[] _positions = new Vector3[4] {   new Vector3(-30, 0, -30), 
                                                  new Vector3(30, 0, 30), 
                                                  new Vector3(30, 0, -30),
                                                  new Vector3(-30, 0, 30)  
                                              };
        float[] _rotations = new float[4] { (float)(Math.PI / 4), (float)(-3 * Math.PI / 4.0), (float)(-Math.PI / 4.0), (float)(3 * Math.PI / 4.0) };
        /// <summary>
        /// Seconds of step time the host lets pass before any bot script runs.
        /// </summary>
        float _tps_attente = 7.0f;


        /// <summary>
        /// Join counter used as the spawn slot index. It only grows, so a gamer who leaves does not
        /// free a slot.
        /// </summary>
        int _nb_joueur;
        string _AI_Script;

        float _tps_ecoule;

        bool _isTraining;
        /// <summary>
        /// Name of the dummy bot made in training mode, driven from the keyboard in ReadNanoInputs.
        /// </summary>
        string _nanoTraining;

        DefaultThirdPersonController _camera_controller;

        public ObjectManager(PhysicsWorld world, Construction construct, SceneManager scene, NetworkSession session, DefaultThirdPersonController camera_controller, string AI_Script, bool isTraining)
        {
            _session = session;
            _construct = construct;
            _world = world;
            _scene = scene;
            _movingObjects = new Dictionary<string, MovingObject>();
            _pendingDestroyableObjects = new List<IDestroyable>();
            _destroyableObjects = new Dictionary<string, MovingObject>();

            _world.Base.AddActuator(this);

            _camera_controller = camera_controller;
            _AI_Script = AI_Script;
            _tps_ecoule = 0.0f;

            _isTraining = isTraining;
            _nanoTraining = "";
        }

        /*
         * used to take the object to handle
         * */
        private NanoBot getNanoBot(string nanoId)
        {
            // A missing id gives null; a null id throws, since Dictionary rejects null keys.
            MovingObject mo = null;
            _movingObjects.TryGetValue(nanoId, out mo);
            // Only CreateNanoBot fills the dictionary, always with a NanoBot, so the cast holds.
            return (NanoBot)mo;
        }


        #region Objects Creation

        /*
         * creation des objets du jeu et connection aux evenements
         * */
        public void CreateAllObjects()
        {
            if (_isTraining)                                      //si on est en train d'entrainer un Bot
                _nanoTraining = NewNanoBot(new Vector3(0, 0, 0), 0, "NanoTraining");
            HookSessionEvents();
        }


        /*
         * brencher les evenements de l'objet de reseau (Session)
         * */
        private void HookSessionEvents()
        {
            _session.GamerJoined += new EventHandler<GamerJoinedEventArgs>(GamerJoinedEventHandler);
            _session.GamerLeft += new EventHandler<GamerLeftEventArgs>(_session_GamerLeft);
            _session.SessionEnded += new EventHandler<NetworkSessionEndedEventArgs>(SessionEndedEventHandler);
        }

        /*
         * evenement generé lorsqu'un joueur nous quitte
         * */
        void _session_GamerLeft(object sender, GamerLeftEventArgs e)
        {
            // Tag holds the bot Name set when this gamer joined.
            NanoBot mo = getNanoBot(e.Gamer.Tag as string);
            if (mo == null)
                return;

            // The bot leaves the dictionaries now; its Destroy runs over later updates.
            RemoveObject(mo);
        }


        /*
         * evenement generé lorsqu'un joueur joint notre serveur
         * */
        /// <summary>
        /// This event handler is called when a new gamer joins our session.
        /// </summary>
        void GamerJoinedEventHandler(object sender, GamerJoinedEventArgs e)
        {
            // A fifth gamer gets no bot, and its Tag stays unset.
            if (_nb_joueur >= 4)
                return;

            // Tag keeps the bot Name; every later lookup of a gamer's bot goes through it.
            e.Gamer.Tag = NewNanoBot(_positions[_nb_joueur], _rotations[_nb_joueur], e.Gamer.Gamertag);
            NanoBot nb = getNanoBot(e.Gamer.Tag as string);

            // The host keeps its own script directly. A local client sends its script as its first
            // packet, and the host reads a packet as the script for as long as that bot's AIScript
            // is still null.
            if (_session.IsHost && e.Gamer.IsLocal)      //si c'est le serveur, on sauvegarde le script AI
            {
                nb.AIScript = _AI_Script;
            }
            else
            {
                if (e.Gamer.IsLocal)
                {
                    // Sent reliably because the host takes the first packet from this gamer as the
                    // script.
                    _packetWriter.Write(_AI_Script);                                                // envoi du code Lua
                    (e.Gamer as LocalNetworkGamer).SendData(_packetWriter, SendDataOptions.ReliableInOrder, _session.Host);
                }
            }



            if (e.Gamer.IsLocal)
            {
                if (_isTraining)
                {
                    // In training the camera follows the dummy with no pan, instead of the
                    // player's own bot.
                    _camera_controller.Target = getNanoBot(_nanoTraining).NodeBody;
                    _camera_controller.Pan = 0;
                }
                else
                {
                    _camera_controller.Target = getNanoBot(e.Gamer.Tag as string).NodeBody;
                    // Pan matches the spawn heading; _nb_joueur is still this gamer's slot because
                    // it only grows below.
                    _camera_controller.Pan = _rotations[_nb_joueur];
                }
            }

            // Incremented last, after both array lookups have used the slot.
            _nb_joueur++;
            Console.WriteLine(e.Gamer.Gamertag + " : " + e.Gamer.Tag);
        }


        /*
         * evenement generé lorsque la partie est terminée
         * */
        void SessionEndedEventHandler(object sender, NetworkSessionEndedEventArgs e)
        {
            Console.WriteLine(e.EndReason);
            // Update checks _session for null after _session.Update, since this handler can run
            // inside that call.
            _session.Dispose();
            _session = null;
        }

        #endregion


        #region NanoBots

        /*
         * On cree un NanoBot a une position precise 
         * on l'ajoute a l'arbre des objets dans la fenetre
        */
        private string NewNanoBot(Vector3 pose, float rotation, string player_name)
        {
            string nbID;

            // nbID is the bot Name, used as the dictionary key and the gamer Tag.
            SceneNode nano = CreateNanoBot(pose, rotation, player_name, out nbID);
            _scene.RootNode.AttachChild(nano);

            return nbID;
        }

        /*
         * On cree un NanoBot a une position et une rotation precise et 
         * on l'ajoute au manager.
        */
        private SceneNode CreateNanoBot(Vector3 pose, float rotation, string player_name, out string nanoId)
        {
            MovingObject movingObj = new NanoBot(_world, _construct, _scene, this, !_session.IsHost, player_name);
            nanoId = movingObj.Name;
            // Add throws on a duplicate key, so every bot needs a distinct TargetName and Name.
            _destroyableObjects.Add(movingObj.TargetName, movingObj);
            _movingObjects.Add(movingObj.Name, movingObj);
            // Registration goes through the dispatcher. This method runs from GamerJoined, which
            // fires inside _session.Update during this manager's own Update.
            _world.Base.Dispatcher.Schedule(() =>
            {
                _world.Base.AddActuator(movingObj);
            });

            // put the object at the desired world position
            movingObj.NodeObject.WorldPose = Converter.ToXna(new TransformMatrix(Matrix.Identity, pose));   //pas de rotation a l'initialisation
            // Angle in radians about world up; spawn headings come from _rotations.
            movingObj.NodeObject.WorldRotation = Microsoft.Xna.Framework.Quaternion.CreateFromAxisAngle(Microsoft.Xna.Framework.Vector3.Up, rotation);

            return movingObj.NodeObject;
        }



        /*
         * Destruction d'un NanoBot
         */
        private void RemoveObject(MovingObject destroyableObject)
        {
            // Queued first, then dropped from both dictionaries. Queries and scripts stop seeing
            // the bot at once while its Destroy still runs.
            _pendingDestroyableObjects.Add(destroyableObject);
            _movingObjects.Remove(destroyableObject.Name);
            _destroyableObjects.Remove(destroyableObject.Name);
        }

        #endregion


        #region NanoBots functions


        /*
         * Renvoi la position de l'obstacle le plus proche
         */
        public float DistanceToNextObstacle(NanoBot nb)
        {
            RayHit hit = _world.Base.RayCastClosest(nb.TractorRay);                                 // on lance le rayon (l'avant du robot)
            // -1 when nothing is hit or the hit lies beyond MaxDistanceView.
            return (hit == null || hit.Distance > NanoBot.MaxDistanceView) ? -1 : hit.Distance;
        }

        /*
         * Determine si un NanoBot nous vise
         */
        public bool IsShootingOnMe(NanoBot nb)
        {
            return getShooters(nb).Count > 0;
        }


        /*
         * Renvoi la liste des NanoBots qui nous visent
         */
        public List<NanoBot> getShooters(NanoBot nb)
        {
            List<NanoBot> shooters = new List<NanoBot>();

            foreach (MovingObject nano in _movingObjects.Values)                                     //on prend tous les NanoBots
            {
                RayHit hit = _world.Base.RayCastClosest(((NanoBot)nano).TractorRay);                 // on lance le rayon (l'avant du robot)
                // Actor names start with the bot Name and a dot, so the text before the first dot
                // names the bot.
                if (hit != null && hit.Actor.Name.Split('.')[0] == nb.Name                                          //on cherche si son rayon nous touche
                    && ((NanoBot)nano).Shoot && nano.Name != nb.Name)                                //si il nous touche tout en tirant ce n'est pas nous
                    shooters.Add((NanoBot)nano);                                                     //on le met dans la liste
            }

            return shooters;
        }


        /*
         * Donne le nombre d'ennemis vivants
         * */
        public double EnemiesAliveNbr(NanoBot nb)
        {
            // Counts every other bot held, the training dummy included; nb itself is not read.
            return _movingObjects.Count - 1;
        }

        /*
         * Renvoi Vrai si l'obstacle le plus proche est un NanoBot
         */
        public bool IsNextObstacleEnemy(NanoBot nb)
        {
            return getCible(nb) != null;
        }


        /*
         * Renvoi le NanoBot visé
         */
        public NanoBot getCible(NanoBot nb)
        {
            RayHit hit = _world.Base.RayCastClosest(nb.TractorRay);
            // Anything beyond MaxDistanceView counts as not seen.
            if (hit == null || hit.Distance > NanoBot.MaxDistanceView)
                return null;


            foreach (MovingObject nano in _movingObjects.Values)                                    //on prend tous les NanoBots
            {
                if (hit.Actor.Name.Split('.')[0] == nano.Name)                                      //on cherche si son rayon nous touche
                    return (NanoBot)nano;                                                           //on le renvoi
            }
            return null;
        }


        /*
         * Determine si l'ennemi le plus proche bouge vers la gauche
         */
        public bool IsEnemyMovingLeft(NanoBot nb)
        {
            RayHit hit = _world.Base.RayCastClosest(nb.TractorRay);

            foreach (MovingObject nano in _movingObjects.Values)                                               //on prend tous les NanoBots
            {
                NanoBot nb_enemy = (NanoBot)nano;
                // Unlike getCible, this has no distance limit. A Rotate in [-π/2, π/2] counts as
                // left; IsEnemyMovingRight tests the exact complement.
                if (hit != null && hit.Actor.Name.Split('.')[0] == nb_enemy.Name                       //on cherche si son rayon nous touche 
                && nb_enemy.Rotate <= Math.PI / 2 && nb_enemy.Rotate >= -Math.PI / 2)
                {
                    return true;
                }
            }

            return false;
        }


        /*
         * Determine si l'ennemi le plus proche bouge vers la droite
         */
        public bool IsEnemyMovingRight(NanoBot nb)
        {
            RayHit hit = _world.Base.RayCastClosest(nb.TractorRay);

            foreach (MovingObject nano in _movingObjects.Values)                                               //on prend tous les NanoBots
            {
                NanoBot nb_enemy = (NanoBot)nano;
                if (hit != null && hit.Actor.Name.Split('.')[0] == nb_enemy.Name                       //on cherche si son rayon nous touche 
                && (nb_enemy.Rotate > Math.PI / 2 || nb_enemy.Rotate < -Math.PI / 2))
                {
                    return true;
                }
            }

            return false;
        }


        /*
         * Determine si l'ennemi le plus proche fuit
         * */
        public bool IsEnemyRunningAway(NanoBot nb)
        {
            RayHit hit = _world.Base.RayCastClosest(nb.TractorRay);

            foreach (MovingObject nano in _movingObjects.Values)                                               //on prend tous les NanoBots
            {
                NanoBot nb_enemy = (NanoBot)nano;
                // IsEnemyComing tests Rotate >= 0, the exact complement, so for a hit bot exactly
                // one of the two is true.
                if (hit != null && hit.Actor.Name.Split('.')[0] == nb_enemy.Name                       //on cherche si son rayon nous touche 
                && nb_enemy.Rotate < 0)                                                 //et si sa rotation est inferieur a 0 il fuit
                {
                    return true;
                }
            }

            return false;
        }

        /*
         * Determine si l'ennemi le plus proche arrive
         * */
        public bool IsEnemyComing(NanoBot nb)
        {
            RayHit hit = _world.Base.RayCastClosest(nb.TractorRay);

            foreach (MovingObject nano in _movingObjects.Values)                                               //on prend tous les NanoBots
            {
                NanoBot nb_enemy = (NanoBot)nano;
                if (hit != null && hit.Actor.Name.Split('.')[0] == nb_enemy.Name                       //on cherche si son rayon nous touche 
                && nb_enemy.Rotate >= 0)                                                 //et si sa rotation est superieure ou egal a 0 il nous a vu
                {
                    return true;
                }
            }

            return false;
        }

        /*
         * Tire un rayon (2x plus gros que son caisson avant)
         */
        public void LaunchDestructionRay(string nanoId, float timeStep)
        {
            MovingObject mo = null;
            _movingObjects.TryGetValue(nanoId, out mo);
            if (mo != null && ((NanoBot)mo).TractorRay != null)
            {
                RayHit hit = _world.Base.RayCastClosest(((NanoBot)mo).TractorRay);

                string hitObject = hit == null ? null : hit.Actor.Name.Split('.')[0];
                MovingObject destroyableObject;
                // Bots already queued for destruction take no more damage and cannot be queued
                // twice.
                if (hit != null && _destroyableObjects.TryGetValue(hitObject, out destroyableObject)
                    && !_pendingDestroyableObjects.Contains(destroyableObject))
                {
                    // 80·√2 ≈ 113.1 is the diagonal of an 80 by 80 square. A hit at 56.6 gives
                    // 0.5.
                    double Pourcent = 1 - (hit.Distance / Math.Sqrt(2.0 * Math.Pow(80.0, 2.0)));                   //on calcul le pourcentage de l'impact (100% si collé)
                    // Scaled by the step, so damage per second does not follow the frame rate. A
                    // step of 0.034 at 56.6 takes 2 × 0.5 = 1 HP.
                    float cible_dmg = (timeStep / 0.017f) * (float)Pourcent;                                       //dmg = 1 une collision frontal (100% hp en 0.85 sec a la longueur max)
                    ((NanoBot)destroyableObject).HP -= cible_dmg;                                                  //on met a jour les HPs de la cible

                    if (((NanoBot)destroyableObject).HP <= 0)                                                          //si les HP de la cible <=0
                    {
                        Console.WriteLine(hitObject + " est mort !");
                        RemoveObject(destroyableObject);
                    }
                }
            }
        }

        #endregion

        #region update and connection

        public string Name
        {
            // Name under which the world knows this actuator.
            get { return "MovingObjectManager"; }
        }

        /*
         * Appelée a chaque update du world
         * */
        public void Update(float timeStep)
        {
            // 100 s of step time advance DayTime by 1. Intensity is (1 − 2t)² up to 0.5, then (2t
            // − 1)²: 1 at t = 0, 0.25 at 0.25, 0 at 0.5.
            _scene.DayTime += timeStep / 100.0f;
            float intensity = (_scene.DayTime <= 0.5) ? (float)(Math.Pow((1.0f - _scene.DayTime * 2.0), 2.0)) : (float)(Math.Pow((_scene.DayTime - 0.5f) * 2.0, 2.0));
            // The scene needs a "Light" node holding a DirectionalLight entity. With another type,
            // the as cast gives null and the next line throws.
            DirectionalLight light = (_scene.RootNode.GetChild("Light").GetEntity("DirectionalLight")) as DirectionalLight;
            light.Color = new Microsoft.Xna.Framework.Graphics.Color(intensity, intensity, intensity);

            // Walks backwards so that removing an item does not skip the next one. It runs before
            // the session check, so destruction goes on after the session ends.
            for (int i = _pendingDestroyableObjects.Count - 1; i >= 0; i--)
            {
                if (_pendingDestroyableObjects[i].Destroy(timeStep))
                    _pendingDestroyableObjects.Remove(_pendingDestroyableObjects[i]);
            }


            if (this._session == null)
                return;

            // Inputs
            foreach (LocalNetworkGamer gamer in _session.LocalGamers)
            {
                UpdateLocalGamer(gamer);
            }

            // Update the session object.
            if (_session.IsHost == true) //si serveur
                ServerWriteGameStateToClients();


            _session.Update();
            // The session may have ended, and been dropped, in its Update.
            if (_session == null)
                return;

            NetworkReadInput();

            // Clients stop here, so scripts run on the host only.
            if (_session.IsHost == false) //si client
                return;

            // Commands are already applied during the wait; only scripts are held back.
            if (_tps_ecoule < _tps_attente)
            {
                _tps_ecoule += timeStep;

                return;
            }

            // Update our MovingObjects here on the server.
            foreach (MovingObject mo in _movingObjects.Values)
            {
                // Bots with no Actor are skipped.
                if (mo != null && mo.Actor != null)
                {
                    ((NanoBot)mo).ExecuteScript(timeStep);
                }
            }
        }


        /*
         * Methode qui permet de savoir si on est un client ou un serveur pour appeler la methode adaptée
         * */
        private void NetworkReadInput()
        {
            foreach (LocalNetworkGamer gamer in _session.LocalGamers)
            {
                if (gamer.IsHost == true)
                    ServerReadInputFromClients(gamer);
                else
                    ClientReadGameStateFromServer(gamer);
            }
        }

        /*
         * Lecture des messages en attente envoyé par les clients sur le serveur.
         * */
        private void ServerReadInputFromClients(LocalNetworkGamer gamer)
        {
            // Keep reading as long as incoming packets are available.
            while (gamer.IsDataAvailable)
            {
                NetworkGamer sender;
                // Read a single packet from the network. 
                gamer.ReceiveData(_packetReader, out sender);

                // Discard packets sent by local gamers: we already know their state!
                if (sender.IsLocal)
                    continue;

                // Look up the gamer.
                NanoBot mo = getNanoBot(sender.Tag as string);

                if (mo != null && mo.AIScript == null)
                {
                    mo.AIScript = _packetReader.ReadString();
                    continue;
                }

                // After the script, every packet from a client is one Int32 command word.
                int command = _packetReader.ReadInt32();

                // The command has already been read and is dropped. return ends the loop, so
                // packets still queued wait for the next Update.
                if (null == mo)
                    return;

                MakeNanoInputs(command, mo);
            }
        }

        /*
         * Lecture des messages en attente envoyer par le serveur sur les clients
         * */

        private void ClientReadGameStateFromServer(LocalNetworkGamer gamer)
        {
            // Keep reading as long as incoming packets are available.
            while (gamer.IsDataAvailable)
            {
                NetworkGamer sender;

                // Read a single packet from the network. 
                gamer.ReceiveData(_packetReader, out sender);

                // One packet holds a record per gamer, back to back. The layout must match
                // ServerWriteGameStateToClients field for field.
                while (_packetReader.Position < _packetReader.Length)
                {
                    // NetworkGamer.Id is a byte, written first by the host.
                    var gameobjId = _packetReader.ReadByte();

                    NetworkGamer target = _session.FindGamerById(gameobjId);

                    bool isRemoved = _packetReader.ReadBoolean();
                    if (isRemoved == true)
                    {
                        if (target != null)
                        {
                            NanoBot mo = getNanoBot(target.Tag as string);
                            if (mo != null)
                                RemoveObject(mo);
                        }

                        continue;
                    }

                    bool shootOn = _packetReader.ReadBoolean();
                    float distance = _packetReader.ReadSingle();
                    Microsoft.Xna.Framework.Vector3 position = _packetReader.ReadVector3();
                    float HPs = _packetReader.ReadSingle();

                    bool actorMissing = _packetReader.ReadBoolean();

                    Microsoft.Xna.Framework.Vector3 angularVelocity = new Microsoft.Xna.Framework.Vector3(0, 0, 0);
                    Microsoft.Xna.Framework.Vector3 centerOfMass = new Microsoft.Xna.Framework.Vector3(0, 0, 0);
                    Microsoft.Xna.Framework.Vector3 linearVelocity = new Microsoft.Xna.Framework.Vector3(0, 0, 0);

                    // The three vectors are present only when the host had an Actor. Reading them
                    // regardless of the flag would misalign every later record.
                    if (actorMissing == false)
                    {
                        angularVelocity = _packetReader.ReadVector3();
                        centerOfMass = _packetReader.ReadVector3();
                        linearVelocity = _packetReader.ReadVector3();
                    }


                    // Fields are read in full even for unknown gamers, to keep the reader in step
                    // with the packet.
                    if (target != null)
                    {
                        NanoBot mo = getNanoBot(target.Tag as string);
                        if (mo != null)
                        {
                            mo.Shoot = shootOn;
                            mo.Distance = distance;
                            mo.Contact = new Vector3(position.X, position.Y, position.Z);
                            mo.HP = HPs;

                            // The local Actor can be missing even when the host's was not.
                            if (actorMissing == false && mo.Actor != null)
                            {
                                mo.Actor.GlobalAngularVelocity = Converter.ToSimply(angularVelocity);
                                mo.Actor.GlobalCenterOfMass = Converter.ToSimply(centerOfMass);
                                mo.Actor.GlobalLinearVelocity = Converter.ToSimply(linearVelocity);
                            }
                        }
                    }
                }
            }
        }

        /*
         * Le serveur informe tous les joueurs de l'etat de ses entites
         */
        /// <summary>
        /// This is where the server sends out our network packets to be
        /// received by the clients.
        /// </summary>
        private void ServerWriteGameStateToClients()
        {
            foreach (NetworkGamer gamer in _session.AllGamers)
            {
                NanoBot mo = getNanoBot(gamer.Tag as string);

                // First, telegraph which Gamer this data belongs to.
                _packetWriter.Write(gamer.Id);
                // A gamer without a bot, whether removed or never given one, gets only its id and
                // true.
                bool isRemoved = mo == null;
                _packetWriter.Write(isRemoved);

                if (isRemoved == false)
                {
                    Microsoft.Xna.Framework.Vector3 pos = Converter.ToXna(mo.Contact);
                    _packetWriter.Write(mo.Shoot);
                    _packetWriter.Write(mo.Distance);
                    _packetWriter.Write(pos);
                    _packetWriter.Write(mo.HP);

                    _packetWriter.Write(mo.Actor == null);
                    if (mo.Actor != null)
                    {
                        _packetWriter.Write(Converter.ToXna(mo.Actor.GlobalAngularVelocity));
                        _packetWriter.Write(Converter.ToXna(mo.Actor.GlobalCenterOfMass));
                        _packetWriter.Write(Converter.ToXna(mo.Actor.GlobalLinearVelocity));
                    }
                }
            }

            // Send our combined packet to all players.
            {
                // Only called on the host, so Host is local. With no recipient, SendData goes to
                // every gamer; InOrder may drop packets but never delivers an older state after a
                // newer one.
                LocalNetworkGamer lng = (LocalNetworkGamer)_session.Host;
                lng.SendData(_packetWriter, SendDataOptions.InOrder);
            }
        }


        /*
         * Le client informe le serveur sur ses actions et inversement
         */

        private void UpdateLocalGamer(LocalNetworkGamer gamer)
        {
            int cmdWord = ReadNanoInputs();

            // A client sends its word every update; the host applies its own word directly.
            if (_session.IsHost == false)
            {
                _packetWriter.Write(cmdWord);

                gamer.SendData(_packetWriter, SendDataOptions.InOrder, _session.Host);
                return;
            }

            // Get our Vehicle, and feed it our commands.
            NanoBot mo = getNanoBot(gamer.Tag as string);

            if (mo != null)
                MakeNanoInputs(cmdWord, mo);
        }

        /*
         * Relève si une commande a ete donné
         */

        private int ReadNanoInputs()
        {
            KeyboardState ks = Keyboard.GetState();
            int cmdWord = 0;

            if (ks.IsKeyDown(Keys.Up) || ks.IsKeyDown(Keys.Z))
            {
                _camera_controller.D -= 0.5f;
            }
            else if (ks.IsKeyDown(Keys.Down) || ks.IsKeyDown(Keys.S))
            {
                _camera_controller.D += 0.5f;
            }

            // Training keys steer the dummy directly, without a command word.
            NanoBot mo = getNanoBot(_nanoTraining);
            if (mo != null)
            {
                if (ks.IsKeyDown(Keys.K))
                {
                    mo.TurnLeft();
                }
                else
                if (ks.IsKeyDown(Keys.M))
                {
                    mo.TurnRight();
                }
                else
                {
                    mo.StopTurning();
                }


                if (ks.IsKeyDown(Keys.O))
                {
                    mo.MoveForward();
                }
                else
                if (ks.IsKeyDown(Keys.L))
                {
                    mo.MoveBackward();
                }
                else
                {
                    mo.StopMoving();
                }
                
                if (ks.IsKeyDown(Keys.Space))
                {
                    mo.StartShooting();
                }
                else
                {
                    mo.StopShooting();
                }
            }
            
            return cmdWord;
        }

        /*
         * Applique la commande uniquement sur le NanoBot du client
         * */
        void MakeNanoInputs(int cmd, NanoBot nano)
        {
            // Start commands run before the off commands, so for a word holding both, the stop
            // call comes last. A word of 0 changes nothing.
            if ((cmd & (int)Commande.MOVE_FRONT) != 0)
            {
                nano.MoveForward();
            }
            if ((cmd & (int)Commande.MOVE_BACK) != 0)
            {
                nano.MoveBackward();
            }
            if ((cmd & (int)Commande.TURN_LEFT) != 0)
            {
                nano.TurnLeft();
            }
            if ((cmd & (int)Commande.TURN_RIGHT) != 0)
            {
                nano.TurnRight();
            }
            if ((cmd & (int)Commande.MOVE_OFF) != 0)
            {
                nano.StopMoving();
            }
            if ((cmd & (int)Commande.TURN_OFF) != 0)
            {
                nano.StopTurning();
            }
            if ((cmd & (int)Commande.SHOOT_ON) != 0)
            {
                nano.StartShooting();
            }
            if ((cmd & (int)Commande.SHOOT_OFF) != 0)
            {
                nano.StopShooting();
            }
        }

        #endregion
    }
}
