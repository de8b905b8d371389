// Stand-in for Photon Fusion NetworkRunner: one local peer on the in-process LocalCloud — start/lobby/shutdown with the callbacks, scene load, spawn/despawn with authority, one tick a frame (OnInput, FixedUpdateNetwork, Render).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using Fusion.Photon.Realtime;
using Fusion.Sockets;

namespace Fusion
{
    public class NetworkRunner : MonoBehaviour
    {
        enum Phase { Idle, Starting, JoiningLobby, InLobby, Running, Shutdown }

        /// <summary>
        /// Fixed at 60, and Update runs exactly one tick per frame however long the frame took;
        /// Fusion reads the tick rate from its project config and runs as many ticks as the elapsed
        /// time needs.
        /// </summary>
        const int TickRate = 60;
        const int DefaultMaxPlayers = 10;

        static uint lastObjectId;
        static readonly List<NetworkRunner> running = new List<NetworkRunner>();
        static readonly SessionInfo noSession = new SessionInfo { IsValid = false, Region = null, MaxPlayers = 0, IsOpen = false, IsVisible = false };

        Phase phase;
        readonly List<INetworkRunnerCallbacks> added = new List<INetworkRunnerCallbacks>();
        readonly List<NetworkObject> objects = new List<NetworkObject>();
        readonly List<PlayerRef> players = new List<PlayerRef>();
        readonly Dictionary<PlayerRef, NetworkObject> playerObjects = new Dictionary<PlayerRef, NetworkObject>();
        StartGameArgs args;
        TaskCompletionSource<StartGameResult> pending;
        SessionInfo session;
        bool sessionInCloud;
        string lobby, region, lastListKey;
        AuthenticationValues lobbyAuth;
        INetworkSceneManager sceneManager;
        int sceneStage;
        SceneRef? sceneToLoad;
        bool joinAnnounced;
        NetworkInput tickInput;
        bool inTick;

        public GameMode GameMode { get; private set; }
        public PlayerRef LocalPlayer { get; private set; }
        public bool ProvideInput { get; set; }
        public float DeltaTime => 1f / TickRate;
        public bool IsRunning => phase == Phase.Running;
        public bool IsCloudReady => phase == Phase.InLobby || (phase == Phase.Running && GameMode != GameMode.Single);
        public bool IsConnectedToServer => phase == Phase.Running && (GameMode == GameMode.Shared || GameMode == GameMode.Client);
        /// <summary>
        /// Always true while running, because this runner never resimulates; a Fusion client also
        /// runs resimulation ticks, and IsForward is false in those.
        /// </summary>
        public bool IsForward => IsRunning;
        public SessionInfo SessionInfo => session ?? noSession;
        // The input other peers' games send each tick for their players, which a host simulates.
        public readonly Dictionary<PlayerRef, NetworkInput> PeerInput = new Dictionary<PlayerRef, NetworkInput>();

        internal static PlayerRef CurrentLocalPlayer => running.Count > 0 ? running[running.Count - 1].LocalPlayer : PlayerRef.None;

        // ---- callbacks ----

        public void AddCallbacks(params INetworkRunnerCallbacks[] callbacks)
        {
            foreach (var c in callbacks)
                if (c != null && !added.Contains(c)) added.Add(c);
        }

        // Callbacks registered with AddCallbacks plus the ones on the runner's own GameObject.
        List<INetworkRunnerCallbacks> Callbacks()
        {
            var list = new List<INetworkRunnerCallbacks>();
            if (this != null)
                foreach (var mb in GetComponents<MonoBehaviour>())
                    if (mb is INetworkRunnerCallbacks c) list.Add(c);
            foreach (var c in added)
                if (!list.Contains(c)) list.Add(c);
            return list.FindAll(c => !(c is UnityEngine.Object o) || o != null);
        }

        void Invoke(Action<INetworkRunnerCallbacks> call)
        {
            foreach (var c in Callbacks()) Try(() => call(c));
        }

        static void Try(Action action)
        {
            try { action(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        // ---- start, lobby, shutdown ----

        public Task<StartGameResult> StartGame(StartGameArgs startArgs)
        {
            // Nothing is connected here. The next Update runs Connect against LocalCloud, and the
            // returned task completes there.
            if (phase == Phase.Starting || phase == Phase.JoiningLobby || phase == Phase.Running)
                return Task.FromResult(new StartGameResult(ShutdownReason.AlreadyRunning));
            args = startArgs;
            phase = Phase.Starting;
            pending = new TaskCompletionSource<StartGameResult>();
            DontDestroyOnLoad(gameObject);
            return pending.Task;
        }

        public Task<StartGameResult> JoinSessionLobby(SessionLobby sessionLobby, string lobbyID = null, AuthenticationValues authentication = null,
            AppSettings customAppSettings = null, bool? useDefaultCloudPorts = false)
        {
            if (phase == Phase.Starting || phase == Phase.JoiningLobby || phase == Phase.Running)
                return Task.FromResult(new StartGameResult(ShutdownReason.AlreadyRunning));
            lobby = sessionLobby == SessionLobby.Custom ? lobbyID : sessionLobby == SessionLobby.Shared ? LocalCloud.DefaultLobby(GameMode.Shared) : LocalCloud.DefaultLobby(GameMode.Host);
            region = RegionOf(customAppSettings);
            lobbyAuth = authentication;
            lastListKey = null;
            phase = Phase.JoiningLobby;
            pending = new TaskCompletionSource<StartGameResult>();
            DontDestroyOnLoad(gameObject);
            return pending.Task;
        }

        /// <summary>
        /// Runs all of its work before it returns and gives back a completed task; Fusion's
        /// shutdown is asynchronous, and its task finishes later.
        /// </summary>
        public Task Shutdown(bool destroyGameObject = true, ShutdownReason shutdownReason = ShutdownReason.Ok, bool forceShutdownProcedure = false)
        {
            bool active = phase == Phase.Starting || phase == Phase.JoiningLobby || phase == Phase.InLobby || phase == Phase.Running;
            if (active || forceShutdownProcedure) ShutdownCore(shutdownReason);
            if (destroyGameObject && this != null) Destroy(gameObject);
            return Task.CompletedTask;
        }

        void OnDestroy()
        {
            if (phase == Phase.Starting || phase == Phase.JoiningLobby || phase == Phase.InLobby || phase == Phase.Running)
                ShutdownCore(ShutdownReason.Ok);
        }

        void ShutdownCore(ShutdownReason reason)
        {
            foreach (var no in objects.ToArray())
                if (no != null) Despawn(no, false);
            phase = Phase.Shutdown;
            running.Remove(this);
            sceneStage = 0;
            sceneToLoad = null;
            objects.Clear();
            players.Clear();
            playerObjects.Clear();
            if (sessionInCloud && session != null && LocalPlayer.IsRealPlayer)
            {
                session.PlayerCount--;
                if (session.PlayerCount <= 0) LocalCloud.Sessions.Remove(session);
            }
            sessionInCloud = false;
            LocalPlayer = PlayerRef.None;
            Complete(new StartGameResult(reason == ShutdownReason.Ok ? ShutdownReason.OperationCanceled : reason));
            Invoke(c => c.OnShutdown(this, reason));
        }

        void Complete(StartGameResult result)
        {
            var p = pending;
            pending = null;
            p?.TrySetResult(result);
        }

        void Fail(ShutdownReason reason)
        {
            var p = pending;
            pending = null;
            ShutdownCore(reason);
            p?.TrySetResult(new StartGameResult(reason));
        }

        static string RegionOf(AppSettings settings) =>
            string.IsNullOrEmpty(settings?.FixedRegion) ? LocalCloud.BestRegion : settings.FixedRegion;

        static ShutdownReason? CloudRefusal(AuthenticationValues auth, string region)
        {
            if (LocalCloud.FailNextStart is ShutdownReason forced) { LocalCloud.FailNextStart = null; return forced; }
            if (!LocalCloud.Regions.Contains(region)) return ShutdownReason.InvalidRegion;
            if (LocalCloud.Authenticate != null && !LocalCloud.Authenticate(auth)) return ShutdownReason.CustomAuthenticationFailed;
            return null;
        }

        void Update()
        {
            switch (phase)
            {
                case Phase.Starting: Connect(); break;
                case Phase.JoiningLobby: EnterLobby(); break;
                case Phase.InLobby: SendSessionList(); break;
                case Phase.Running: RunFrame(); break;
            }
        }

        void EnterLobby()
        {
            var refusal = CloudRefusal(lobbyAuth, region);
            if (refusal != null) { Fail(refusal.Value); return; }
            phase = Phase.InLobby;
            Complete(new StartGameResult(ShutdownReason.Ok));
        }

        // The lobby's session list, sent once on joining and again whenever it changes.
        void SendSessionList()
        {
            var list = LocalCloud.List(lobby, region);
            string key = string.Join("|", list.Select(s => $"{s.Name}/{s.PlayerCount}/{s.MaxPlayers}/{s.IsOpen}"));
            if (key == lastListKey) return;
            lastListKey = key;
            Invoke(c => c.OnSessionListUpdated(this, list));
        }

        void Connect()
        {
            var a = args;
            GameMode = a.GameMode;
            region = RegionOf(a.CustomPhotonAppSettings);
            if (!Enum.IsDefined(typeof(GameMode), GameMode)) { Fail(ShutdownReason.Error); return; }

            if (GameMode == GameMode.Single)
            {
                session = new SessionInfo { Name = a.SessionName ?? "Single", Region = region, MaxPlayers = 1, IsOpen = false, IsVisible = false };
                sessionInCloud = false;
                LocalPlayer = PlayerRef.FromIndex(session.nextPlayerId++);
                session.PlayerCount = 1;
                session.masterClient = LocalPlayer;
            }
            else
            {
                var refusal = CloudRefusal(a.AuthValues, region);
                if (refusal != null) { Fail(refusal.Value); return; }
                string name = a.SessionName ?? Guid.NewGuid().ToString();
                var found = LocalCloud.Find(name, region);
                if (GameMode == GameMode.AutoHostOrClient) GameMode = found != null ? GameMode.Client : GameMode.Host;
                if (found == null)
                {
                    if (GameMode == GameMode.Client || (GameMode == GameMode.Shared && a.EnableClientSessionCreation == false))
                    { Fail(ShutdownReason.GameNotFound); return; }
                    found = new SessionInfo { Name = name, Region = region, MaxPlayers = a.PlayerCount ?? DefaultMaxPlayers, Lobby = a.CustomLobbyName ?? LocalCloud.DefaultLobby(GameMode) };
                    LocalCloud.Sessions.Add(found);
                }
                else
                {
                    if (GameMode == GameMode.Host || GameMode == GameMode.Server) { Fail(ShutdownReason.ServerInRoom); return; }
                    if (!found.IsOpen) { Fail(ShutdownReason.GameClosed); return; }
                    if (found.PlayerCount >= found.MaxPlayers) { Fail(ShutdownReason.GameIsFull); return; }
                    if ((GameMode == GameMode.Client || GameMode == GameMode.Shared) && LocalCloud.FailNextConnect is NetConnectFailedReason why)
                    {
                        LocalCloud.FailNextConnect = null;
                        // Reports a fixed loopback address with the reason LocalCloud was set to
                        // give; Fusion passes the address it actually failed to reach.
                        Invoke(c => c.OnConnectFailed(this, NetAddress.CreateFromIpPort("127.0.0.1", 5055), why));
                        Fail(why == NetConnectFailedReason.ServerFull ? ShutdownReason.GameIsFull : why == NetConnectFailedReason.Timeout ? ShutdownReason.PhotonCloudTimeout : ShutdownReason.ConnectionRefused);
                        return;
                    }
                }
                session = found;
                sessionInCloud = true;
                if (GameMode != GameMode.Server)
                {
                    LocalPlayer = PlayerRef.FromIndex(session.nextPlayerId++);
                    session.PlayerCount++;
                }
                if (!session.masterClient.IsRealPlayer) session.masterClient = LocalPlayer;
            }

            phase = Phase.Running;
            running.Add(this);
            players.Clear();
            if (LocalPlayer.IsRealPlayer) players.Add(LocalPlayer);
            joinAnnounced = false;
            if (IsConnectedToServer) Invoke(c => c.OnConnectedToServer(this));
            if (phase != Phase.Running) return;
            Complete(new StartGameResult(ShutdownReason.Ok));
            // The scene load begins next frame, after the caller has seen the result.
            sceneToLoad = a.Scene is SceneRef scene && scene.IsValid ? scene : SceneRef.None;
        }

        // ---- scenes ----

        void LoadScene(SceneRef scene)
        {
            sceneManager = args.SceneManager is UnityEngine.Object o && o == null ? null : args.SceneManager;
            if (sceneManager == null)
                sceneManager = GetComponent<NetworkSceneManagerDefault>() ?? gameObject.AddComponent<NetworkSceneManagerDefault>();
            Invoke(c => c.OnSceneLoadStart(this));
            if (phase != Phase.Running) return;
            sceneStage = 1;
            Try(() => sceneManager.LoadScene(this, scene));
        }

        // Scene NetworkObjects are attached and spawned, then OnSceneLoadDone, then the local player joins.
        void FinishSceneLoad()
        {
            var sceneObjects = FindObjectsOfType<NetworkObject>().Where(no => no.Runner == null || !no.IsValid).ToList();
            foreach (var no in sceneObjects) Register(no, PlayerRef.None, SceneAuthority());
            foreach (var no in sceneObjects) CallSpawned(no);
            Invoke(c => c.OnSceneLoadDone(this));
            if (phase != Phase.Running || joinAnnounced || !LocalPlayer.IsRealPlayer) return;
            joinAnnounced = true;
            Invoke(c => c.OnPlayerJoined(this, LocalPlayer));
        }

        PlayerRef SceneAuthority() =>
            GameMode == GameMode.Shared || GameMode == GameMode.Client ? session.masterClient : LocalPlayer;

        // ---- ticks ----

        void RunFrame()
        {
            if (sceneToLoad is SceneRef next)
            {
                sceneToLoad = null;
                if (next.IsValid) LoadScene(next);
                else FinishSceneLoad();
                return;
            }
            if (sceneStage == 1)
            {
                if (sceneManager == null || !sceneManager.IsBusy) sceneStage = 2;
                return;
            }
            if (sceneStage == 2)
            {
                sceneStage = 0;
                FinishSceneLoad();
                return;
            }
            Step();
        }

        void Step()
        {
            objects.RemoveAll(no => no == null);
            tickInput = null;
            if (ProvideInput && LocalPlayer.IsRealPlayer)
            {
                var input = new NetworkInput();
                Invoke(c => c.OnInput(this, input));
                tickInput = input;
            }
            inTick = true;
            try
            {
                foreach (var no in objects.ToArray())
                {
                    if (phase != Phase.Running) return;
                    if (no == null || !no.IsValid || !Simulates(no)) continue;
                    foreach (var b in no.behaviours.ToArray())
                        if (b != null && no.IsValid && b.isActiveAndEnabled) Try(b.FixedUpdateNetwork);
                }
            }
            finally { inTick = false; }
            foreach (var no in objects.ToArray())
            {
                if (phase != Phase.Running) return;
                if (no == null || !no.IsValid) continue;
                foreach (var b in no.behaviours.ToArray())
                    if (b != null && no.IsValid && b.isActiveAndEnabled) Try(b.Render);
            }
        }

        // Shared mode simulates what this peer has state authority over; a client what it predicts; a host/single peer everything.
        bool Simulates(NetworkObject no)
        {
            if (GameMode == GameMode.Shared) return no.HasStateAuthority;
            if (GameMode == GameMode.Client) return no.HasStateAuthority || no.HasInputAuthority;
            return true;
        }

        internal bool TryGetInput<T>(PlayerRef player, out T input) where T : struct, INetworkInput
        {
            if (inTick && tickInput != null && player.IsRealPlayer && player == LocalPlayer) return tickInput.TryGet(out input);
            if (inTick && player != LocalPlayer && PeerInput.TryGetValue(player, out var peer)) return peer.TryGet(out input);
            input = default;
            return false;
        }

        /// <summary>
        /// Gives the same LocalCloud value for every player; Fusion measures each player's own
        /// round trip.
        /// </summary>
        public double GetPlayerRtt(PlayerRef player) => IsRunning && GameMode != GameMode.Single ? LocalCloud.RoundTripTime : 0;

        // ---- spawn / despawn ----

        public NetworkObject Spawn(NetworkObject prefab, Vector3? position = null, Quaternion? rotation = null, PlayerRef? inputAuthority = null) =>
            SpawnCore(prefab, position, rotation, inputAuthority ?? PlayerRef.None, LocalPlayer);

        public T Spawn<T>(T prefab, Vector3? position = null, Quaternion? rotation = null, PlayerRef? inputAuthority = null) where T : SimulationBehaviour =>
            SpawnCore(prefab, position, rotation, inputAuthority ?? PlayerRef.None, LocalPlayer);

        T SpawnCore<T>(T prefab, Vector3? position, Quaternion? rotation, PlayerRef input, PlayerRef state) where T : Component
        {
            if (prefab == null) throw new ArgumentNullException(nameof(prefab));
            if (!IsRunning) { Debug.LogError("Fusion: Spawn on a runner that is not running"); return null; }
            if (GameMode == GameMode.Client) { Debug.LogError("Fusion: only the host or server can spawn"); return null; }
            if (prefab.GetComponentInChildren<NetworkObject>(true) == null) throw new ArgumentException($"{prefab.name} has no NetworkObject");

            T clone = position.HasValue ? Instantiate(prefab, position.Value, rotation ?? prefab.transform.rotation) : Instantiate(prefab);
            if (rotation.HasValue && !position.HasValue) clone.transform.rotation = rotation.Value;
            var root = clone.gameObject;
            if (!root.activeSelf) root.SetActive(true);
            var nested = root.GetComponentsInChildren<NetworkObject>(true);
            foreach (var no in nested) Register(no, input, state);
            foreach (var no in nested) CallSpawned(no);
            return clone;
        }

        void Register(NetworkObject no, PlayerRef input, PlayerRef state)
        {
            no.Runner = this;
            no.Id = new NetworkId(++lastObjectId);
            no.InputAuthority = input;
            no.StateAuthority = state;
            no.IsValid = true;
            no.behaviours.Clear();
            no.nested.Clear();
            foreach (var child in no.GetComponentsInChildren<NetworkObject>(true))
                if (child != no) no.nested.Add(child);
            foreach (var b in no.GetComponentsInChildren<SimulationBehaviour>(true))
            {
                if (b.GetComponentInParent<NetworkObject>(true) != no) continue;
                b.Runner = this;
                b.Object = no;
                no.behaviours.Add(b);
            }
            if (!objects.Contains(no)) objects.Add(no);
        }

        static void CallSpawned(NetworkObject no)
        {
            foreach (var b in no.behaviours.ToArray())
                if (b is ISpawned s && no.IsValid) Try(s.Spawned);
        }

        // Attaches a scene object this runner does not know yet (this peer takes its state authority).
        public void Attach(NetworkObject networkObject)
        {
            if (networkObject == null || !IsRunning || (networkObject.IsValid && networkObject.Runner == this)) return;
            Register(networkObject, PlayerRef.None, LocalPlayer);
            CallSpawned(networkObject);
        }

        public void Despawn(NetworkObject networkObject)
        {
            if (networkObject == null || !networkObject.IsValid) return;
            if (networkObject.Runner != this)
            {
                if (networkObject.Runner != null) networkObject.Runner.Despawn(networkObject);
                return;
            }
            Despawn(networkObject, true);
        }

        // Despawned(runner, hasState) on the object and the NetworkObjects nested in it when it was spawned, then it is destroyed.
        void Despawn(NetworkObject networkObject, bool keepsState)
        {
            foreach (var no in new[] { networkObject }.Concat(networkObject.nested))
            {
                if (no == null || !no.IsValid || no.Runner != this) continue;
                bool hasState = keepsState && no.HasStateAuthority;
                no.IsValid = false;
                foreach (var b in no.behaviours.ToArray())
                    if (b is IDespawned d) Try(() => d.Despawned(this, hasState));
                objects.Remove(no);
                foreach (var key in playerObjects.Where(kv => kv.Value == no).Select(kv => kv.Key).ToList()) playerObjects.Remove(key);
            }
            if (networkObject != null) Destroy(networkObject.gameObject);
        }

        public void SetPlayerObject(PlayerRef player, NetworkObject networkObject) => playerObjects[player] = networkObject;

        // ---- other peers (tests and the host stand in for them) ----

        // Another peer joins the running session: it takes the session's next player id and a seat, and OnPlayerJoined runs here.
        public PlayerRef JoinRemotePlayer()
        {
            if (!IsRunning || GameMode == GameMode.Single) throw new InvalidOperationException("no running session to join");
            if (session.PlayerCount >= session.MaxPlayers) throw new InvalidOperationException("the session is full");
            var player = PlayerRef.FromIndex(session.nextPlayerId++);
            session.PlayerCount++;
            players.Add(player);
            Invoke(c => c.OnPlayerJoined(this, player));
            return player;
        }

        // What that peer's own game spawns reaches this peer with the peer as input and state authority and its [Networked]
        // properties as the peer set them (name → value, on the clone's NetworkBehaviours); then Spawned runs here.
        public T SpawnRemote<T>(T prefab, Vector3 position, Quaternion rotation, PlayerRef player, IDictionary<string, object> state = null) where T : Component
        {
            if (!players.Contains(player) || player == LocalPlayer) throw new ArgumentException($"{player} is not another peer of this session");
            T clone = Instantiate(prefab, position, rotation);
            var nested = clone.GetComponentsInChildren<NetworkObject>(true);
            foreach (var no in nested) Register(no, player, player);
            if (state != null)
                foreach (var b in clone.GetComponentsInChildren<NetworkBehaviour>(true))
                    foreach (var (name, value) in state)
                        for (var t = b.GetType(); t != null && t != typeof(NetworkBehaviour); t = t.BaseType)
                        {
                            var p = t.GetProperty(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
                            if (p == null || !p.IsDefined(typeof(NetworkedAttribute), true)) continue;
                            p.SetValue(b, value);
                            break;
                        }
            foreach (var no in nested) CallSpawned(no);
            return clone;
        }

        // The peer leaves: PlayerLeft on the IPlayerLeft behaviours, OnPlayerLeft here; what it had state authority over and
        // nobody despawned stays, with no state authority.
        public void LeaveRemotePlayer(PlayerRef player)
        {
            if (!players.Contains(player) || player == LocalPlayer) throw new ArgumentException($"{player} is not another peer of this session");
            players.Remove(player);
            session.PlayerCount--;
            foreach (var no in objects.ToArray())
                foreach (var b in no.behaviours.ToArray())
                    if (b is IPlayerLeft left && no.IsValid) Try(() => left.PlayerLeft(player));
            Invoke(c => c.OnPlayerLeft(this, player));
            foreach (var no in objects.Where(o => o != null && o.IsValid && o.StateAuthority == player)) no.StateAuthority = PlayerRef.None;
        }
    }
}
