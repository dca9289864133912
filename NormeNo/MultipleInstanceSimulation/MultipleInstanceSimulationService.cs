/*
 * Builds a simulated world with two camera-carrying differential-drive robots and links each robot
 * to its own "realm" partner service, which receives camera frames and returns motor values. Start
 * subscribes to engine notifications, configures each realm to capture variables rather than
 * images, subscribes to it, sets the main view, fills the world and arms a timer. Each timer tick
 * posts UpdateFrame to the service's own port; the handler captures each camera, packs the pixels
 * as 24-bit RGB bytes, sends them to the matching realm, then spawns a query for LEFT_MOTOR and
 * RIGHT_MOTOR that sets that robot's torques. The camera fields are the shared state: a delete
 * notification clears them, and the timer loop stops when the first one is null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Net;
using System.Runtime.InteropServices;

using Microsoft.Ccr.Core;
using Microsoft.Dss.Core;
using Microsoft.Dss.Core.Attributes;
using Microsoft.Dss.Core.DsspHttp;
using Microsoft.Dss.ServiceModel.Dssp;
using Microsoft.Dss.ServiceModel.DsspServiceBase;
using Microsoft.Dss.Services.Constructor;
using Microsoft.Dss.Services.SubscriptionManager;
using Microsoft.Robotics.PhysicalModel;
using Microsoft.Robotics.Services.WebCam;
using Microsoft.Robotics.Simulation;
using Microsoft.Robotics.Simulation.Engine;
using Microsoft.Robotics.Simulation.Physics;
using NormeNo.Proxy;
using W3C.Soap;
using submgr = Microsoft.Dss.Services.SubscriptionManager;
using WebCam = Microsoft.Robotics.Services.Simulation.Sensors.SimulatedWebcam;
using UpdateFrame = Microsoft.Robotics.Services.WebCam.UpdateFrame;

namespace NormeNo.MultipleInstanceSimulation
{
    [Contract(Contract.Identifier)]
    [DisplayName("MultipleInstanceSimulation")]
    [Description("The MultipleInstanceSimulation Service")]
    public class MultipleInstanceSimulationService : DsspServiceBase
    {
        /// <summary>
        /// Port that receives simulation engine notifications; Start creates it and subscribes it,
        /// and DeleteEntityNotificationHandler listens on it.
        /// </summary>
        private SimulationEnginePort _notificationTarget;
        /// <summary>
        /// Cameras mounted on robot 1 and robot 2, set by PopulateWorld; a null value makes
        /// UpdateFrameHandler skip that camera, and a null _entity1 also stops the timer loop.
        /// </summary>
        private CameraEntity _entity1, _entity2;

        /// <summary>
        /// CreateAlways gives each of the two realm partners its own new service instance, so
        /// frames and variable queries for robot 1 and robot 2 stay separate.
        /// </summary>
        [Partner("realm1", Contract = "http://www.normeno.com/2008/12/interface.html", CreationPolicy = PartnerCreationPolicy.CreateAlways)]
        private InterfaceOperations _realmPort1 = new InterfaceOperations();
        /// <summary>
        /// Notification target passed to the realm 1 Subscribe call in Start.
        /// </summary>
        private InterfaceOperations _realmNotify1 = new InterfaceOperations();
        [Partner("realm2", Contract = "http://www.normeno.com/2008/12/interface.html", CreationPolicy = PartnerCreationPolicy.CreateAlways)]
        private InterfaceOperations _realmPort2 = new InterfaceOperations();
        /// <summary>
        /// Notification target passed to the realm 2 Subscribe call in Start.
        /// </summary>
        private InterfaceOperations _realmNotify2 = new InterfaceOperations();

        /// <summary>
        /// UseExisting binds to the simulation engine that is already running instead of starting
        /// another one.
        /// </summary>
        [Partner("Engine", Contract = Microsoft.Robotics.Simulation.Engine.Proxy.Contract.Identifier, CreationPolicy = PartnerCreationPolicy.UseExisting)]
        private Microsoft.Robotics.Simulation.Engine.Proxy.SimulationEnginePort _engineServicePort = new Microsoft.Robotics.Simulation.Engine.Proxy.SimulationEnginePort();
        [Partner("SubMgr", Contract = submgr.Contract.Identifier, CreationPolicy = PartnerCreationPolicy.CreateAlways)]
        private submgr.SubscriptionManagerPort _subMgrPort = new submgr.SubscriptionManagerPort();

        /// <summary>
        /// Motor bases that GetVariable1 and GetVariable2 drive; they are set only in
        /// PopulateWorld, so those queries depend on PopulateWorld having run first.
        /// </summary>
        LegoNXTTribot robotBaseEntity1  = null;
        LegoNXTTribot robotBaseEntity2 = null;

        /// <summary>
        /// Service state
        /// </summary>
        private WebCamState _state = new WebCamState();

        /// <summary>
        /// Service Port
        /// </summary>
        [ServicePort("/MultipleInstanceSimulation", AllowMultipleInstances = false)]
        WebCamOperations _mainPort = new WebCamOperations();

        /// <summary>
        /// Service Constructor
        /// </summary>
        public MultipleInstanceSimulationService(DsspServiceCreationPort creationPort) : 
                base(creationPort)
        {
        }

        /// <summary>
        /// Service Start
        /// </summary>
        protected override void Start()
        {
            //
            // Listen on the main port for requests and call the appropriate handler.
            //

            base.Start();

            // Subscribe to the simulation engine
            _notificationTarget = new SimulationEnginePort();
            // Subscribing before any entity is inserted means deletions of entities added later in
            // Start are also reported.
            SimulationEngine.GlobalInstancePort.Subscribe(base.ServiceInfo.PartnerList, _notificationTarget);
            // The receiver is persistent (true), so every delete notification runs the handler,
            // not just the first one.
            Activate(Arbiter.Receive(true, _notificationTarget, DeleteEntityNotificationHandler));

            // Both realms get the same settings except for the port, 6060 for realm 1 and 6061 for
            // realm 2, so the two sessions use different endpoints.
            SetCaptureRequest req = new SetCaptureRequest();
            req.captureImage = false;
            req.captureVariable = true;
            req.Hostname = "localhost";
            req.Port = 6060;
            // Capture has to be configured on a realm before frames are sent to it, which
            // UpdateFrameHandler does once the timer fires.
            _realmPort1.SetCapture(req);
            _realmPort1.Subscribe(_realmNotify1);

            SetCaptureRequest req2 = new SetCaptureRequest();
            req2.captureImage = false;
            req2.captureVariable = true;
            req2.Hostname = "localhost";
            req2.Port = 6061;
            _realmPort2.SetCapture(req2);
            _realmPort2.Subscribe(_realmNotify2);

            // The view is set before the world is filled, and PopulateWorld must run before the
            // timer fires, because CheckForUpdate returns and stops the loop when _entity1 is
            // still null.
            SetupCamera();
            PopulateWorld();

            // One-shot receive; CheckForUpdate re-arms the timer on each call, so the first frame
            // request comes 100 ms after start.
            Activate(Arbiter.Receive(false, TimeoutPort(100), CheckForUpdate));
        }

        /// <summary>
        /// Drives the frame loop: each call arms the next one-shot timeout, so a single chain runs.
        /// With UpdateInterval 200 this posts about five UpdateFrame messages per second. Only
        /// _entity1's interval sets the pace for both cameras. Once _entity1 is null the method
        /// returns without re-arming, and nothing in this class starts the loop again.
        /// </summary>
        private void CheckForUpdate(DateTime time)
        {
            if ( _entity1 == null ) return;
            
            if ( _entity1.UpdateInterval != 0 )
            {
                _mainPort.Post(new UpdateFrame());
                Activate(Arbiter.Receive(false, TimeoutPort(_entity1.UpdateInterval), CheckForUpdate));
            } else {
                // An interval of zero sends no frame but keeps the loop alive, polling once per
                // second until an interval is set.
                Activate(Arbiter.Receive(false, TimeoutPort(1000), CheckForUpdate)); // try again in a sec
            }
        }

        /// <summary>
        /// Clears both cameras whichever entity was deleted, so any delete notification stops frame
        /// capture for both robots.
        /// </summary>
        private void DeleteEntityNotificationHandler(DeleteSimulationEntity del)
        {
            _entity1 = null;
            _entity2 = null;
        }


        /// <summary>
        /// Handles the drop request
        /// </summary>
        /// <param name="drop">incoming drop request</param>
        /// <returns></returns>
        [ServiceHandler(ServiceHandlerBehavior.Teardown)]
        public IEnumerator<ITask> DropHandler(DsspDefaultDrop drop)
        {
            // Default teardown of the service; the realm partners are not told about the drop
            // here.
            DefaultDropHandler(drop);
            yield break;
        }

        /// <summary>
        /// Define the camera
        /// </summary>
        void SetupCamera()
        {
            // Set a camera view that sees the origin
            CameraView view = new CameraView();
            // Fixed main-view camera placed near the robots, which start at x=1 and x=2, and
            // looking slightly down toward them.
            view.EyePosition = new Vector3(2.491269f, 0.598689f, 1.046625f);
            view.LookAtPoint = new Vector3(1.873792f, 0.40983f, 0.2830455f);
            SimulationEngine.GlobalInstancePort.Update(view);
        }

        #region World Population

        /// <summary>
        /// The cone is inserted before the robots. Each camera is created before its robot because
        /// AddLegoNxtRobot mounts the camera as a child of the motor base.
        /// </summary>
        void PopulateWorld()
        {
            AddSky();
            AddGround();

            AddConvexMesh("street_cone.obj", new Vector3(0.7f, 1, -2.5f));
            _entity1 = CreateCamera(1);
            robotBaseEntity1 = AddLegoNxtRobot(new Vector3(2, 0.1f, 0), _entity1, 1);

            _entity2 = CreateCamera(2);
            robotBaseEntity2 = AddLegoNxtRobot(new Vector3(1, 0.1f, 0), _entity2, 2); // be careful not too put them on top of each other since the camera colliders with other robot
        }

        void AddSky()
        {
            // Construct a sky box
            var sky = new SkyEntity("sky.dds", "sky_diff.dds");
            SimulationEngine.GlobalInstancePort.Insert(sky);

            // Add a light
            var sun = new LightSourceEntity();
            sun.State.Name = "Sun";
            sun.Type = LightSourceEntityType.Directional;
            sun.Color = new Vector4(0.8f, 0.8f, 0.8f, 1);
            sun.Direction = new Vector3(-1.0f, -1, 0.5f);
            SimulationEngine.GlobalInstancePort.Insert(sun);
        }

        /// <summary>
        /// 64 by 64 samples gives 4096 heights at 100 units spacing. The array must hold exactly
        /// RowCount * ColumnCount entries, which is why both the allocation and the loop use that
        /// product.
        /// </summary>
        void AddGround()
        {
            // Construct a heightfield
            HeightFieldShapeProperties height = new HeightFieldShapeProperties(
                "height field", 64, 100.0f, // number of rows, spacing between rows
                64, 100.0f, // number of columns, spacing between columns
                1.0f, // height scaling
                -1000); // offset

            height.HeightSamples = new HeightFieldSample[height.RowCount * height.ColumnCount];
            for (int k = 0; k < height.RowCount * height.ColumnCount; k++)
            {
                height.HeightSamples[k] = new HeightFieldSample();
                height.HeightSamples[k].Height = (short)(Math.Sin(k * 0.01));
            }
            height.Material = new MaterialProperties("ground", 0.8f, 0.5f, 0.8f);
            HeightFieldEntity heightField = new HeightFieldEntity(height, "03RamieSc.dds");

            SimulationEngine.GlobalInstancePort.Insert(heightField);
        }

        // creates a fairly complex and detailed mesh from an obj file
        void AddConvexMesh(string name, Vector3 pos)
        {
            Shape convexShape = null;
            // Passing a null shape leaves the mesh shape to come from the named .obj file.
            SimplifiedConvexMeshEnvironmentEntity conmesh = new SimplifiedConvexMeshEnvironmentEntity(pos, name, convexShape);
            conmesh.State.MassDensity.Mass = 30.0f;
            // A new GUID is appended so that adding the same file twice still gives every entity a
            // distinct name.
            conmesh.State.Name = "Convex mesh:" + name + ":" + Guid.NewGuid().ToString();
            SimulationEngine.GlobalInstancePort.Insert(conmesh);
        }

        /// <summary>
        /// Builds a 320x240 real-time camera entity named robocam plus the number, and starts a
        /// simulated webcam service bound to that name. The camera is not inserted into the engine
        /// here; AddLegoNxtRobot inserts it as a child of a motor base.
        /// </summary>
        CameraEntity CreateCamera(int num)
        {
            var cameraEntity = new CameraEntity(320, 240);
            cameraEntity.State.Name = "robocam"+num;
            cameraEntity.State.Pose.Position = new Vector3(0, 0.5f, 0);
            cameraEntity.IsRealTimeCamera = true;
            cameraEntity.UpdateInterval = 200; // ms
            // The partner name must equal the entity's State.Name, which is how the webcam service
            // is tied to this camera.
            PartnerType simulationEnginePartner = Partners.CreateEntityPartner("http://localhost/" + cameraEntity.State.Name); // there can be a race condition here since we create a camera after we started already the connection to NormeNo
            WebCam.Proxy.Contract.CreateService(ConstructorPort, simulationEnginePartner);
            return cameraEntity;
        }

        /// <summary>
        /// Mounts the camera on a new motor base and inserts the two together, because the camera
        /// is added as a child before the base is inserted. The id only shapes the base's name, so
        /// each robot must get a distinct id.
        /// </summary>
        LegoNXTTribot AddLegoNxtRobot(Vector3 position, CameraEntity cam, int id)
        {
            LegoNXTTribot motorBase = CreateLegoNxtMotorBase(ref position, id);
            motorBase.InsertEntity(cam);
            SimulationEngine.GlobalInstancePort.Insert(motorBase);
            // Starts the robot turning with a small left torque and zero right torque until the
            // realm's motor values take over.
            motorBase.SetMotorTorque(0.15f, 0.0f); // we set this here, because some bug when starting up
            return motorBase;
        }

        LegoNXTTribot CreateLegoNxtMotorBase(ref Vector3 position, int id)
        {
            LegoNXTTribot motorBase = new LegoNXTTribot(position);
            motorBase.State.Assets.Mesh = "LegoNXTTribot.bos";
            motorBase.State.Name = "LegoNXTMotorBase_"+id;
            // Starts a simulated differential drive service whose partner name matches the base's
            // State.Name, so it drives this entity. The position is read but not changed despite
            // being passed by ref.
            CreateService("http://schemas.microsoft.com/robotics/simulation/services/2006/05/simulateddifferentialdrive.html", Partners.CreateEntityPartner("http://localhost/" + motorBase.State.Name));
            return motorBase;
        }
        #endregion

#region main handles
        /// <summary>
        /// Handles an HTTP Get on the state
        /// </summary>
        /// <param name="get">The Http Get message</param>
        /// <returns></returns>
        [ServiceHandler(ServiceHandlerBehavior.Concurrent)]
        public IEnumerator<ITask> HttpGetHandler(HttpGet get)
        {
            // Replies with the current _state object as the HTTP body.
            get.ResponsePort.Post(new HttpResponseType(HttpStatusCode.OK, _state));
            yield break;
        }

        /// <summary>
        /// Handles a replace of the state
        /// </summary>
        /// <param name="replace">the new value for the frame grabber service state</param>
        [ServiceHandler(ServiceHandlerBehavior.Exclusive)]
        public IEnumerator<ITask> ReplaceHandler(Microsoft.Robotics.Simulation.Engine.Replace replace)
        {
            // Acknowledges the replace without changing any state.
            replace.ResponsePort.Post(new DefaultReplaceResponseType());
            yield break;
        }

        /// <summary>
        /// Update the latest frame from the camera
        /// </summary>
        /// <param name="update">the update request</param>
        [ServiceHandler(ServiceHandlerBehavior.Exclusive)]
        public IEnumerator<ITask> UpdateFrameHandler(UpdateFrame update)
        {
            // ask NormeNo to get the LEFT and RIGHT variable
            
            if ( _entity1 != null )
            {
                PortSet<int[],Exception> portSet = new PortSet<int[],Exception>();
                // CaptureScene answers on this port set with either a pixel array or an exception,
                // and the Choice below waits for whichever comes first.
                _entity1.CaptureScene(portSet);

                Handler<int[]> h1 = new Handler<int[]>(pixels =>
                {
                    BitmapData bitmapData = null;
                    Bitmap b = _entity1.CreateBitmapFromArray(pixels);
                    if (b != null)
                    {
                        Size s = b.Size;

                        try
                        {
                            // Locking as 24bppRgb gives three bytes per pixel whatever the
                            // camera's own format is.
                            bitmapData = b.LockBits(new Rectangle(Point.Empty, s), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);

                            SetFrameRequest request = new SetFrameRequest();
                            // For a 320x240 camera this is 320 * 240 * 3 = 230400 bytes. Copying
                            // it in one block treats rows as packed, which holds when Width * 3 is
                            // a multiple of four, as 960 is here.
                            int length = s.Width * s.Height * 3;
                            request.pixels = new byte[length];
                            request.Size = new Size(s.Width, s.Height);

                            Marshal.Copy(bitmapData.Scan0, request.pixels, 0, length);

                            // The frame is sent before the variable query is spawned, so the realm
                            // has this frame when the motor values are requested.
                            _realmPort1.SetFrame(request);
                            SpawnIterator(GetVariable1);
                        }
                        catch (Exception ex)
                        {
                            update.ResponsePort.Post(Fault.FromException(ex));
                        }
                        finally
                        {
                            // The bitmap is unlocked only if LockBits succeeded, and it is
                            // disposed in every case, including after a fault.
                            if (bitmapData != null)
                            {
                                b.UnlockBits(bitmapData);
                            }
                            b.Dispose();
                        }
                    }
                });

                Handler<Exception> h2 = new Handler<Exception>(ex =>
                {
                    update.ResponsePort.Post(Fault.FromException(ex));
                });

                yield return Arbiter.Choice(
                    portSet,
                    h1,
                    h2);
            }

            if ( _entity2 != null )
            {
                PortSet<int[], Exception> portSet = new PortSet<int[], Exception>();
                // Same sequence as camera 1, but the pixels go to realm 2 and GetVariable2 drives
                // robot 2.
                _entity2.CaptureScene(portSet);

                Handler<int[]> h1 = new Handler<int[]>(pixels =>
                {
                    BitmapData bitmapData = null;
                    // Uses _entity1 to turn the pixel array into a bitmap; it is read at the
                    // moment the handler runs, after the Choice has fired.
                    Bitmap b = _entity1.CreateBitmapFromArray(pixels);
                    if (b != null)
                    {
                        Size s = b.Size;

                        try
                        {
                            bitmapData = b.LockBits(new Rectangle(Point.Empty, s), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);

                            SetFrameRequest request = new SetFrameRequest();
                            int length = s.Width * s.Height * 3;
                            request.pixels = new byte[length];
                            request.Size = new Size(s.Width, s.Height);

                            Marshal.Copy(bitmapData.Scan0, request.pixels, 0, length);

                            _realmPort2.SetFrame(request);
                            SpawnIterator(GetVariable2);
                        }
                        catch (Exception ex)
                        {
                            update.ResponsePort.Post(Fault.FromException(ex));
                        }
                        finally
                        {
                            if (bitmapData != null)
                            {
                                b.UnlockBits(bitmapData);
                            }
                            b.Dispose();
                        }
                    }
                });

                Handler<Exception> h2 = new Handler<Exception>(ex =>
                {
                    update.ResponsePort.Post(Fault.FromException(ex));
                });

                yield return Arbiter.Choice(
                    portSet,
                    h1,
                    h2);
            }
        }

        /// <summary>
        /// Asks realm 1 for LEFT_MOTOR and RIGHT_MOTOR and maps each value to a torque as (v - 128)
        /// / 128. So 0 gives -1, 128 gives 0 and 255 gives about 0.99. If either value is null the
        /// torques are left unchanged; a fault is only logged.
        /// </summary>
        public IEnumerator<ITask> GetVariable1()
        {
            QueryVariablesRequest vars = new QueryVariablesRequest();
            vars._names = new System.Collections.Generic.List<string>();
            vars._names.Add("LEFT_MOTOR");
            vars._names.Add("RIGHT_MOTOR");
            if ( vars != null)
            {
                Handler<QueryVariablesResponse> h1 = new Handler<QueryVariablesResponse>((res) =>
                {
                    // The response values are read by position, index 0 for LEFT_MOTOR and index 1
                    // for RIGHT_MOTOR, matching the order the names were added.
                    if (res._values[0] != null && res._values[1] != null)
                    {
                        var left = (Convert.ToInt32(res._values[0]) - 128.0f) / 128.0f;
                        var right = (Convert.ToInt32(res._values[1]) - 128.0f) / 128.0f;

                        robotBaseEntity1.SetMotorTorque(left, right);
                    }
                });

                Handler<Fault> h2 = new Handler<Fault>((f) =>
                {
                    // oh well, makes some noise out of it anyway
                    LogError(LogGroups.Console, "Could not query webcam frame", f);
                });

                // Waits for either the variable response or a fault from realm 1, whichever
                // arrives first.
                yield return Arbiter.Choice(
                    _realmPort1.QueryVariables(vars),
                    h1,
                    h2
                    );
            }
        }

        /// <summary>
        /// Same as GetVariable1 but queries realm 2 and drives robotBaseEntity2; the two copies
        /// must be kept in step when either is changed.
        /// </summary>
        public IEnumerator<ITask> GetVariable2()
        {
            QueryVariablesRequest vars = new QueryVariablesRequest();
            vars._names = new System.Collections.Generic.List<string>();
            vars._names.Add("LEFT_MOTOR");
            vars._names.Add("RIGHT_MOTOR");
            if (vars != null)
            {
                Handler<QueryVariablesResponse> h1 = new Handler<QueryVariablesResponse>((res) =>
                {
                    // Index 0 is LEFT_MOTOR and index 1 is RIGHT_MOTOR, so with 64 and 192 the
                    // torques become -0.5 and 0.5 and the robot turns in place.
                    if (res._values[0] != null && res._values[1] != null)
                    {
                        var left = (Convert.ToInt32(res._values[0]) - 128.0f) / 128.0f;
                        var right = (Convert.ToInt32(res._values[1]) - 128.0f) / 128.0f;

                        robotBaseEntity2.SetMotorTorque(left, right);
                    }
                });

                Handler<Fault> h2 = new Handler<Fault>((f) =>
                {
                    // oh well, makes some noise out of it anyway
                    LogError(LogGroups.Console, "Could not query webcam frame", f);
                });

                yield return Arbiter.Choice(
                    _realmPort2.QueryVariables(vars),
                    h1,
                    h2
                    );
            }
        }
#endregion
    }
}
