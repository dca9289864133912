// Stand-in for the physics simulation engine and its entities (Microsoft.Robotics.*). No renderer and no
// physics: the engine keeps the world and prints what is inserted, a camera hands back a plain grey
// frame of its size, a robot records the torques it is given, and deleting an entity notifies subscribers.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Microsoft.Ccr.Core;
using Microsoft.Dss.Core.Attributes;
using Microsoft.Dss.ServiceModel.Dssp;
using Microsoft.Dss.Services.Constructor;
using Microsoft.Robotics.PhysicalModel;
using Microsoft.Robotics.Simulation.Physics;
using W3C.Soap;

namespace Microsoft.Robotics.PhysicalModel
{
    public struct Vector3
    {
        public float X, Y, Z;
        public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }
    }

    public struct Vector4
    {
        public float X, Y, Z, W;
        public Vector4(float x, float y, float z, float w) { X = x; Y = y; Z = z; W = w; }
    }
}

namespace Microsoft.Robotics.Simulation
{
    public static class Partners
    {
        /// <summary>The partner that ties an engine service to the entity at this address.</summary>
        public static PartnerType CreateEntityPartner(string uri)
        {
            return new PartnerType { Name = "Entity", Service = uri };
        }
    }
}

namespace Microsoft.Robotics.Simulation.Physics
{
    public class Shape { }

    public class MaterialProperties
    {
        /// <summary>
        /// The name and the three coefficients are dropped in this stub; the engine's
        /// MaterialProperties keeps them as the material's restitution and friction values.
        /// </summary>
        public MaterialProperties(string name, float restitution, float dynamicFriction, float staticFriction) { }
    }

    public class HeightFieldSample
    {
        public short Height;
    }

    public class HeightFieldShapeProperties
    {
        public readonly int RowCount, ColumnCount;
        public HeightFieldSample[] HeightSamples;
        public MaterialProperties Material;

        /// <summary>
        /// Only the row and column counts are kept in this stub; the row, column and height scales
        /// and the offset, which the engine uses to size the height field, are dropped.
        /// </summary>
        public HeightFieldShapeProperties(string name, int rowCount, float rowScale, int columnCount, float columnScale, float heightScale, float offset)
        {
            RowCount = rowCount;
            ColumnCount = columnCount;
        }
    }
}

namespace Microsoft.Robotics.Simulation.Engine
{
    public class Pose
    {
        public Vector3 Position;
    }

    public class EntityAssets
    {
        public string Mesh;
    }

    public class MassDensity
    {
        public float Mass;
    }

    public class EntityState
    {
        public string Name;
        public Pose Pose = new Pose();
        public EntityAssets Assets = new EntityAssets();
        public MassDensity MassDensity = new MassDensity();
    }

    public class VisualEntity
    {
        public EntityState State = new EntityState();
        public readonly List<VisualEntity> Children = new List<VisualEntity>();

        public void InsertEntity(VisualEntity child)
        {
            Children.Add(child);
        }
    }

    public class SkyEntity : VisualEntity
    {
        public SkyEntity(string visualTexture, string lightingTexture) { State.Name = "Sky"; }
    }

    public enum LightSourceEntityType { Directional }

    public class LightSourceEntity : VisualEntity
    {
        public LightSourceEntityType Type;
        public Vector4 Color;
        public Vector3 Direction;
    }

    public class HeightFieldEntity : VisualEntity
    {
        public HeightFieldEntity(HeightFieldShapeProperties shape, string texture) { State.Name = "Ground"; }
    }

    public class SimplifiedConvexMeshEnvironmentEntity : VisualEntity
    {
        public SimplifiedConvexMeshEnvironmentEntity(Vector3 position, string mesh, Shape shape) { State.Pose.Position = position; State.Assets.Mesh = mesh; }
    }

    public class CameraEntity : VisualEntity
    {
        readonly int _width, _height;
        /// <summary>
        /// IsRealTimeCamera and UpdateInterval are only stored in this stub; the engine reads them
        /// to decide when the camera renders a new frame.
        /// </summary>
        public bool IsRealTimeCamera;
        public int UpdateInterval;

        public CameraEntity(int width, int height) { _width = width; _height = height; }

        /// <summary>Posts the frame as one 0xAARRGGBB value a pixel: plain grey, as nothing renders here.</summary>
        public void CaptureScene(PortSet<int[], Exception> response)
        {
            int[] pixels = new int[_width * _height];
            Array.Fill(pixels, unchecked((int)0xFF808080));
            response.Post(pixels);
        }

        public Bitmap CreateBitmapFromArray(int[] pixels)
        {
            Bitmap bitmap = new Bitmap(_width, _height, PixelFormat.Format32bppArgb);
            BitmapData data = bitmap.LockBits(new Rectangle(0, 0, _width, _height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            Marshal.Copy(pixels, 0, data.Scan0, pixels.Length);
            bitmap.UnlockBits(data);
            return bitmap;
        }
    }

    public class LegoNXTTribot : VisualEntity
    {
        public float LeftTorque, RightTorque;

        public LegoNXTTribot(Vector3 position) { State.Pose.Position = position; }

        public void SetMotorTorque(float left, float right)
        {
            if (left != LeftTorque || right != RightTorque)
                Console.WriteLine(State.Name + " torque " + left + ", " + right);
            LeftTorque = left;
            RightTorque = right;
        }
    }

    public class CameraView
    {
        public Vector3 EyePosition, LookAtPoint;
    }

    public class DeleteSimulationEntity
    {
        public VisualEntity Body;
    }

    public class Replace : DsspOperation<object, PortSet<DefaultReplaceResponseType, Fault>> { }

    /// <summary>The engine's port; subscribers get a DeleteSimulationEntity for each deleted entity.</summary>
    public class SimulationEnginePort : Port<DeleteSimulationEntity>
    {
        readonly List<VisualEntity> _entities = new List<VisualEntity>();
        readonly List<SimulationEnginePort> _subscribers = new List<SimulationEnginePort>();
        public CameraView View;

        public VisualEntity[] Entities
        {
            get { lock (_entities) return _entities.ToArray(); }
        }

        /// <summary>
        /// The entity is added at once in this stub; the engine's port instead posts an insert
        /// operation for the engine to carry out.
        /// </summary>
        public void Insert(VisualEntity entity)
        {
            lock (_entities)
                _entities.Add(entity);
            Console.WriteLine("Inserted " + entity.GetType().Name + " " + entity.State.Name);
        }

        public void Update(CameraView view)
        {
            View = view;
        }

        public void Subscribe(List<PartnerType> partners, SimulationEnginePort notificationTarget)
        {
            lock (_subscribers)
                _subscribers.Add(notificationTarget);
        }

        public void Delete(VisualEntity entity)
        {
            lock (_entities)
                _entities.Remove(entity);
            lock (_subscribers)
                foreach (SimulationEnginePort subscriber in _subscribers)
                    subscriber.Post(new DeleteSimulationEntity { Body = entity });
        }
    }

    public static class SimulationEngine
    {
        public static readonly SimulationEnginePort GlobalInstancePort = new SimulationEnginePort();
    }

    /// <summary>The engine's entity services (simulated webcam, differential drive): created and left idle.</summary>
    [Contract(Microsoft.Robotics.Services.Simulation.Sensors.SimulatedWebcam.Proxy.Contract.Identifier)]
    [Contract("http://schemas.microsoft.com/robotics/simulation/services/2006/05/simulateddifferentialdrive.html")]
    public class EntityService : Microsoft.Dss.ServiceModel.DsspServiceBase.DsspServiceBase
    {
        [ServicePort("/entity", AllowMultipleInstances = true)]
        PortSet<DsspDefaultLookup, DsspDefaultDrop> _mainPort = new PortSet<DsspDefaultLookup, DsspDefaultDrop>();

        public EntityService(DsspServiceCreationPort creationPort) : base(creationPort) { }
    }
}

namespace Microsoft.Robotics.Simulation.Engine.Proxy
{
    public static class Contract
    {
        public const string Identifier = "http://schemas.microsoft.com/robotics/2006/04/simulationengine.html";
    }

    public class SimulationEnginePort : PortSet<DsspDefaultLookup, DsspDefaultDrop> { }
}

namespace Microsoft.Robotics.Services.Simulation.Sensors.SimulatedWebcam.Proxy
{
    public static class Contract
    {
        public const string Identifier = "http://schemas.microsoft.com/robotics/2006/09/simulatedwebcam.html";

        public static DsspResponsePort<CreateResponse> CreateService(ConstructorPort constructorPort, params PartnerType[] partners)
        {
            return constructorPort.Create(Identifier, partners);
        }
    }
}

namespace Microsoft.Robotics.Services.WebCam
{
    [DataContract]
    public class WebCamState { }

    public class UpdateFrame : DsspOperation<object, PortSet<DefaultUpdateResponseType, Fault>> { }

    public class WebCamOperations : PortSet
    {
        public WebCamOperations() : base(new Port<DsspDefaultLookup>(), new Port<DsspDefaultDrop>(), new Port<Microsoft.Dss.Core.DsspHttp.HttpGet>(),
            new Port<Microsoft.Robotics.Simulation.Engine.Replace>(), new Port<UpdateFrame>()) { }
    }
}

namespace Microsoft.Robotics.Services.WebCam.Proxy
{
    public class WebCamOperations : Microsoft.Robotics.Services.WebCam.WebCamOperations { }
}
