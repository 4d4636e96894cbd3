/*
 * Base for simulated objects that act on each physics step. Update runs the subclass's Move only
 * once a physics actor exists, and Destroy is called repeatedly until it returns true.
 */
using SimplySim.Dynamics;
using SimplySim.Maths;
using SimplySim.Simulation.Engine;
using SimplySim.Xna.Engine.Scene;
using SimplySim.Xna.Engine.Controllers;
using SimplySim.Xna.Engine.Entities;
using SimplySim.Xna.Engine.Resources;
using SimplySim.DataModel;

using SimplySim;

namespace PridaBex
{
    public abstract class MovingObject : IActuator, IDestroyable
    {
        /// <summary>
        /// This counter is shared by every subclass. For example, base name NanoBot with the
        /// counter at 3 gives NanoBot3, and the next object of any subclass gets 4.
        /// </summary>
        static int _nextId = 0;

        private string _name;
        abstract public SceneNode NodeObject { get; }
        abstract public IDynamicActor Actor { get; }

        public MovingObject(string name)
        {
            _name = string.Format("{0}{1}", name, _nextId);
            _nextId++;
        }

        public string Name
        {
            get { return _name; }
        }

        public void Update(float timeStep)
        {
            if (Actor != null)
                Move(timeStep);
        }

        abstract protected void Move(float timeStep);
        abstract public bool Destroy(float timeStep);
        abstract public string TargetName { get; }
    }
}
