/*
 * Bundles three SimplySim construction helpers that are built from one content provider. The XNA
 * engine helper wraps the provider, the simulation engine helper is built on top of that XNA
 * helper, and the data-model helper stands alone. Callers such as NanoBot take one instance and
 * reach all three through read-only properties.
 */
using SimplySim.Threading;
using SimplySim.Maths;
using SimplySim.Events;
using SimplySim.Simulation.Engine;
using SimplySim.Xna.Engine.Scene;
using SimplySim.Xna.Engine.Controllers;
using SimplySim.Xna.Engine.Entities;
using SimplySim.Xna.Engine.Resources;

using SimplySim;

namespace PridaBex
{
    public class Construction
    {
        private SimplySim.Xna.Engine.Construction _xnaEngineConstruct;
        private SimplySim.Simulation.Engine.Construction _engineConstruct;
        private SimplySim.DataModel.Construction _dataModelConstruct;

        public Construction(SimplySim.Xna.Engine.ContentProvider provider)
        {
            // This must be created first, because the simulation engine helper on the next line
            // takes it as its argument.
            _xnaEngineConstruct = new SimplySim.Xna.Engine.Construction(provider);
            _engineConstruct = new SimplySim.Simulation.Engine.Construction(_xnaEngineConstruct);
            _dataModelConstruct = new SimplySim.DataModel.Construction();
        }

        public SimplySim.Xna.Engine.Construction XnaEngineConstruct
        {
            get { return _xnaEngineConstruct; }
        }

        public SimplySim.Simulation.Engine.Construction EngineConstruct
        {
            get { return _engineConstruct; }
        }

        public SimplySim.DataModel.Construction DataModelConstruct
        {
            get { return _dataModelConstruct; }
        }
    }
}
