/*
 * Keeps a launched game process in step with mission edits made in the editor. RunGame starts the
 * game executable with a mission argument and, when live link is requested, opens a named pipe
 * server whose name comes from the new process id. The marker callbacks only record what changed:
 * additions and removals set a re-export flag, and matrix edits queue the marker. On each
 * application idle, the handler re-exports the mission and sends a reboot message if flagged, then
 * sends one position update per queued marker and empties the queue. QuitGame and Dispose stop the
 * pipe and end the game.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using SlimDX;
using DataTypes;

namespace MissionEditor
{
    public class LiveConnectionAspectManager : MarkerAspectManager, IDisposable
    {
        /// <summary>
        /// Each message starts with one of these values written as a 32-bit integer, which tells
        /// the receiver which layout of fields follows.
        /// </summary>
        enum LiveConnectionMessageType
        {
            updatePosition = 1,
            rebootMission = 0
        }

        /// <summary>
        /// Null while no game runs, and also when the game was started without live link.
        /// </summary>
        NamedPipes.Server m_server;
        Process m_gameProcess; 
        /// <summary>
        /// Markers whose matrix changed since the last idle pass, each listed at most once; filled
        /// by OnMarkerPropertyChanged and emptied by OnIdle.
        /// </summary>
        readonly List<Marker> m_changedMarkers;

        string m_gameDeployFolder;
        string m_tempMissionName;
        bool m_exportMission;
        /// <summary>
        /// Gates every marker callback and the idle handler; set from useLiveLink in RunGame and
        /// cleared by QuitGame.
        /// </summary>
        bool m_isLiveLinkOn;
        bool m_binaryExport;
        bool m_precompileAll;
        bool m_precompileWaypoints;

        public LiveConnectionAspectManager(MarkerManager markerManager)
          : base(markerManager)
        {
            m_changedMarkers = new List<Marker>();
            // The idle handler stays hooked for the manager's lifetime and is removed only in
            // Dispose(true) or ReleaseResources.
            Application.Idle += OnIdle;
        }

        void ReleaseResources()
        {
            Application.Idle -= OnIdle;
            QuitGame();
        }

        public void RunGame(string gameDeployFolder, string gameExecutableName, 
                            string temporaryMissionName, string temporaryMissionGroup,
                            [MarshalAs(UnmanagedType.U1)] bool binaryExport,
                            [MarshalAs(UnmanagedType.U1)] bool precompileAll,
                            [MarshalAs(UnmanagedType.U1)] bool precompileWaypoints,
                            [MarshalAs(UnmanagedType.U1)] bool useLiveLink)
        {
            // Stops any earlier game and pipe before the fields are overwritten, so a previous
            // process is not left running without a reference.
            QuitGame();

            m_gameDeployFolder = gameDeployFolder;
            m_tempMissionName = temporaryMissionName;
            m_binaryExport = binaryExport;
            m_precompileAll = precompileAll;
            m_precompileWaypoints = precompileWaypoints;
            m_isLiveLinkOn = useLiveLink;

            try
            {
                string missionName = temporaryMissionGroup + "/" + temporaryMissionName;
                string live = useLiveLink ? "--LiveLink" : "";
                // For group "Tests", name "Temp" and live link on, this gives -mission
                // "Tests/Temp" --LiveLink; with live link off the second placeholder is empty.
                string arguments = string.Format("-mission \"{0}\" {1}", missionName, live);

                m_gameProcess = new Process();
                m_gameProcess.StartInfo.UseShellExecute = false;
                m_gameProcess.StartInfo.FileName = Path.Combine(gameDeployFolder, gameExecutableName);
                m_gameProcess.StartInfo.WorkingDirectory = gameDeployFolder;
                m_gameProcess.StartInfo.Arguments = arguments;
                m_gameProcess.Start();
            }
            catch (Exception e)
            {
                // A process object may exist even though Start threw, so it is disposed and
                // cleared before the error is rethrown with the original as inner exception.
                if (m_gameProcess != null)
                    m_gameProcess.Dispose();
                m_gameProcess = null;
                throw new Exception("Cannot launch game executable. Reason: " + e.Message, e);
            }

            if (useLiveLink)
            {
                // The pipe name includes the process id, so it can be built only after Start
                // succeeded; for id 4242 it is OFPLiveLink4242.
                string pipeName = "OFPLiveLink" + m_gameProcess.Id;
                m_server = new NamedPipes.Server(pipeName);
                m_server.Start();
            }
        }

        public void QuitGame()
        {
            if (m_server != null && m_server.IsRunning)
                m_server.Stop();
            m_server = null;
            
            // HasExited is checked so that Kill is not called on a game the user has already
            // closed.
            if (m_gameProcess != null && !m_gameProcess.HasExited)
                m_gameProcess.Kill();
            m_gameProcess = null;

            // This kills every process named "OFDR", not just the one started here. Failures to
            // read the name or to kill are ignored, for example when a process has already exited.
            Process[] processes = Process.GetProcesses();
            for (int i = 0; i < processes.Length; ++i)
            {
                Process process = processes[i];
                try
                {
                    if (process.ProcessName == "OFDR")
                        process.Kill();
                }
                catch (Exception)
                {
                }
            }

            m_isLiveLinkOn = false;
        }

        public override void OnMarkerAdded(Marker marker)
        {
            if (!m_isLiveLinkOn)
                return;

            // Any addition or removal leads to a full re-export on the next idle pass rather than
            // an incremental message.
            if (m_server != null && m_server.IsRunning)
                m_exportMission = true;
        }

        public override void OnMarkerRemoved(Marker marker)
        {
            if (!m_isLiveLinkOn)
                return;

            if (m_server != null && m_server.IsRunning)
                m_exportMission = true;
        }

        public override void OnMarkerPropertyChanged(Marker marker, BaseProperties properties, string propertyName, object previousValue)
        {
            if (!m_isLiveLinkOn)
                return;

            // Only matrix edits are queued, and the Contains check keeps one entry per marker;
            // since the matrix is read when sending, several moves before an idle pass yield one
            // update with the latest position.
            if (m_server != null && m_server.IsRunning && properties != null &&
                propertyName == "Matrix" && !m_changedMarkers.Contains(marker))
                m_changedMarkers.Add(marker);
        }

        void ExportMission()
        {
            ExporterV2.Export(Mission, m_gameDeployFolder, m_tempMissionName, "Mission Editor", ExportPlatform.Win,
                              m_binaryExport, m_precompileAll, m_precompileWaypoints, false,
                              null, null);
        }

        void OnIdle(object sender, EventArgs e)
        {
            if (!m_isLiveLinkOn)
                return;

            if (m_exportMission)
            {
                m_exportMission = false;
                // Export runs before the reboot message is sent, so the new mission files are
                // written by the time the message goes out.
                ExportMission();

                {
                    NamedPipes.Message message = new NamedPipes.Message();
                    message.WriteInt32((int)LiveConnectionMessageType.rebootMission);
                    message.WriteString(m_tempMissionName);
                    m_server.SendMessage(message);
                }
            }

            foreach (Marker marker in m_changedMarkers)
            {
                TransformProperties transformProperties = marker.GetProperties<TransformProperties>();

                if (transformProperties != null)
                {
                    NamedPipes.Message message = new NamedPipes.Message();
                    message.WriteInt32((int)LiveConnectionMessageType.updatePosition);
                    // Position message layout: type, marker name, then seven floats as translation
                    // X, Y, Z followed by rotation quaternion X, Y, Z, W.
                    message.WriteString(marker.GetProperties<EntityProperties>().Name.Text);

                    Quaternion r = new Quaternion();
                    Vector3 pos = new Vector3();
                    Matrix m = transformProperties.Matrix;
                    // Converts the editor matrix into the game's rotation and translation, taking
                    // the marker's altitude mode into account.
                    EntityExportData.GetQuaternionAndTranslationForGame(marker.MarkerManager.Mission.DatabaseManager,
                        m, transformProperties.AltitudeMode, ref r, ref pos);

                    message.WriteFloat(pos.X);
                    message.WriteFloat(pos.Y);
                    message.WriteFloat(pos.Z);
                    message.WriteFloat(r.X);
                    message.WriteFloat(r.Y);
                    message.WriteFloat(r.Z);
                    message.WriteFloat(r.W);
                    m_server.SendMessage(message);
                }
            }

            // Cleared after every pass so each queued change is sent once.
            m_changedMarkers.Clear();
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                Application.Idle -= OnIdle;
                QuitGame();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Dispose(true) has already released everything, so finalization is suppressed.
            System.GC.SuppressFinalize(this);
        }
    }
}
