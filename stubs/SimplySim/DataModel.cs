// Stand-in for the SimplySim data model loaders: complex objects (.cob) and particles (.par),
// read from plain XML files.
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;

namespace SimplySim.DataModel
{
    public class Construction
    {
        /// <summary>
        /// Reads &lt;ComplexObject&gt;: one top &lt;Node&gt; tree and its &lt;Drive&gt; joints.
        /// </summary>
        public ComplexObject LoadComplexObject(string path)
        {
            XElement file = XDocument.Load(path).Root;
            ComplexObject complexObject = new ComplexObject(ReadNode(file.Element("Node")));
            foreach (XElement drive in file.Elements("Drive"))
                complexObject.Drives.Add(new ComplexObjectDrive((string)drive.Attribute("Name"), (string)drive.Attribute("Actor")));
            return complexObject;
        }

        /// <summary>
        /// Reads &lt;Particle Name="..." Duration="seconds"/&gt;.
        /// </summary>
        public SimplyParticle LoadParticle(string path)
        {
            XElement file = XDocument.Load(path).Root;
            return new SimplyParticle((string)file.Attribute("Name"), (float?)file.Attribute("Duration"));
        }

        private static ComplexObjectNode ReadNode(XElement element)
        {
            ComplexObjectNode node = new ComplexObjectNode((string)element.Attribute("Name"), (string)element.Attribute("Actor"));
            float[] translation = Numbers(element, "Translation", "0 0 0");
            float[] rotation = Numbers(element, "Rotation", "0 0 0 1");
            node.Translation = new Microsoft.Xna.Framework.Vector3(translation[0], translation[1], translation[2]);
            node.Rotation = new Microsoft.Xna.Framework.Quaternion(rotation[0], rotation[1], rotation[2], rotation[3]);
            node.Mass = (float?)element.Attribute("Mass") ?? 1f;
            node.Radius = (float?)element.Attribute("Radius") ?? 0f;
            node.LinearDamping = (float?)element.Attribute("LinearDamping") ?? 0f;
            node.AngularDamping = (float?)element.Attribute("AngularDamping") ?? 0f;
            foreach (XElement child in element.Elements("Node"))
                node.Children.Add(ReadNode(child));
            return node;
        }

        private static float[] Numbers(XElement element, string name, string fallback)
        {
            string[] parts = ((string)element.Attribute(name) ?? fallback).Split(' ');
            return System.Array.ConvertAll(parts, p => float.Parse(p, CultureInfo.InvariantCulture));
        }
    }

    public class ComplexObject
    {
        private ComplexObjectNode _root;
        private List<ComplexObjectDrive> _drives = new List<ComplexObjectDrive>();

        public ComplexObject(ComplexObjectNode root)
        {
            _root = root;
        }

        public ComplexObjectNode Root
        {
            get { return _root; }
        }

        public List<ComplexObjectDrive> Drives
        {
            get { return _drives; }
        }
    }

    /// <summary>
    /// A node of a complex object; with an Actor name it is a part. The first part of a branch is
    /// a body (a sphere of Radius), the parts below it are fixed to it.
    /// </summary>
    public class ComplexObjectNode
    {
        private string _name;
        private string _actor;
        private Microsoft.Xna.Framework.Vector3 _translation;
        private Microsoft.Xna.Framework.Quaternion _rotation;
        private float _mass;
        private float _radius;
        private float _linearDamping;
        private float _angularDamping;
        private List<ComplexObjectNode> _children = new List<ComplexObjectNode>();

        public ComplexObjectNode(string name, string actor)
        {
            _name = name;
            _actor = actor;
        }

        public string Name
        {
            get { return _name; }
        }

        public string Actor
        {
            get { return _actor; }
        }

        public Microsoft.Xna.Framework.Vector3 Translation
        {
            get { return _translation; }
            set { _translation = value; }
        }

        public Microsoft.Xna.Framework.Quaternion Rotation
        {
            get { return _rotation; }
            set { _rotation = value; }
        }

        public float Mass
        {
            get { return _mass; }
            set { _mass = value; }
        }

        public float Radius
        {
            get { return _radius; }
            set { _radius = value; }
        }

        public float LinearDamping
        {
            get { return _linearDamping; }
            set { _linearDamping = value; }
        }

        public float AngularDamping
        {
            get { return _angularDamping; }
            set { _angularDamping = value; }
        }

        public List<ComplexObjectNode> Children
        {
            get { return _children; }
        }
    }

    /// <summary>
    /// A drive joint that spins one part.
    /// </summary>
    public class ComplexObjectDrive
    {
        private string _name;
        private string _actor;

        public ComplexObjectDrive(string name, string actor)
        {
            _name = name;
            _actor = actor;
        }

        public string Name
        {
            get { return _name; }
        }

        public string Actor
        {
            get { return _actor; }
        }
    }

    public class SimplyParticle
    {
        private string _name;
        private float? _duration;

        public SimplyParticle(string name, float? duration)
        {
            _name = name;
            _duration = duration;
        }

        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// In seconds.
        /// </summary>
        public float? Duration
        {
            get { return _duration; }
        }
    }
}
