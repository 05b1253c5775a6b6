// Stand-in for Microsoft.Xna.Framework.GamerServices (XNA 4.0 Xbox LIVE services: sign-in, Guide,
// achievements, leaderboards). It is a plain local stand-in, not the real service: one local gamer
// signs in when the GamerServicesComponent first updates; leaderboard entries are held in memory for
// the run; the achievement list is empty, because the service defines achievements and there is no
// service here, and an award completes without being kept; async BeginX calls complete on a worker
// thread and invoke their callback. Guide.IsTrialMode answers true (unpaid) unless a test sets it
// otherwise; Guide.ShowMarketplace only counts the request and buys nothing; message boxes complete
// at once with no button chosen unless a test sets the choice.
// Only the members the game calls are here.

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// The IAsyncResult of every BeginX call here: the work runs on a thread-pool thread, then the
    /// result is marked complete and the callback is invoked on that thread.
    /// </summary>
    internal sealed class ServiceAsyncResult : IAsyncResult
    {
        private readonly ManualResetEvent _done = new ManualResetEvent(false);
        private object _result;
        private Exception _error;
        private volatile bool _isCompleted;

        private ServiceAsyncResult(object state)
        {
            AsyncState = state;
        }

        public object AsyncState { get; }

        public WaitHandle AsyncWaitHandle
        {
            get { return _done; }
        }

        public bool CompletedSynchronously
        {
            get { return false; }
        }

        public bool IsCompleted
        {
            get { return _isCompleted; }
        }

        public static IAsyncResult Start(Func<object> work, AsyncCallback callback, object state)
        {
            ServiceAsyncResult r = new ServiceAsyncResult(state);
            ThreadPool.QueueUserWorkItem(_ =>
            {
                try
                {
                    r._result = work();
                }
                catch (Exception e)
                {
                    r._error = e;
                }
                r._isCompleted = true;
                r._done.Set();
                if (callback != null)
                {
                    callback(r);
                }
            });
            return r;
        }

        /// <summary>Waits for the work if needed, then returns its result or rethrows its error.</summary>
        public static T End<T>(IAsyncResult result)
        {
            ServiceAsyncResult r = result as ServiceAsyncResult;
            if (r == null)
            {
                throw new ArgumentException("Not an IAsyncResult from this service.", nameof(result));
            }
            r._done.WaitOne();
            if (r._error != null)
            {
                ExceptionDispatchInfo.Capture(r._error).Throw();
            }
            return (T)r._result;
        }
    }

    public enum MessageBoxIcon
    {
        None,
        Alert,
    }

    public static class Guide
    {
        private static volatile bool _isTrialMode = true;
        private static readonly object _choiceLock = new object();
        private static int? _messageBoxChoice;
        private static int _marketplaceRequestCount;

        /// <summary>True (unpaid) unless a test called SetTrialModeForTest(false).</summary>
        public static bool IsTrialMode
        {
            get { return _isTrialMode; }
        }

        /// <summary>No guide UI is ever shown here.</summary>
        public static bool IsVisible
        {
            get { return false; }
        }

        /// <summary>How many times ShowMarketplace was called in this run.</summary>
        public static int MarketplaceRequestCount
        {
            get { return Volatile.Read(ref _marketplaceRequestCount); }
        }

        /// <summary>For tests only; nothing in the game calls it.</summary>
        public static void SetTrialModeForTest(bool isTrial)
        {
            _isTrialMode = isTrial;
        }

        /// <summary>
        /// For tests only: the button index every later message box answers with (null: none).
        /// </summary>
        public static void SetMessageBoxChoiceForTest(int? choice)
        {
            lock (_choiceLock)
            {
                _messageBoxChoice = choice;
            }
        }

        /// <summary>Records the request and buys nothing.</summary>
        public static void ShowMarketplace(PlayerIndex player)
        {
            Interlocked.Increment(ref _marketplaceRequestCount);
        }

        /// <summary>Shows nothing; completes at once with the test's choice, or null.</summary>
        public static IAsyncResult BeginShowMessageBox(string title, string text, IEnumerable<string> buttons,
            int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            int? choice;
            lock (_choiceLock)
            {
                choice = _messageBoxChoice;
            }
            return ServiceAsyncResult.Start(() => choice, callback, state);
        }

        public static int? EndShowMessageBox(IAsyncResult result)
        {
            return ServiceAsyncResult.End<int?>(result);
        }
    }

    public class GameUpdateRequiredException : Exception
    {
        public GameUpdateRequiredException()
            : base("A title update is required.")
        {
        }
    }

    public class SignedInEventArgs : EventArgs
    {
        public SignedInEventArgs(SignedInGamer gamer)
        {
            Gamer = gamer;
        }

        public SignedInGamer Gamer { get; }
    }

    public class Gamer
    {
        private static readonly SignedInGamerCollection _signedInGamers = new SignedInGamerCollection();

        internal Gamer(string gamertag)
        {
            Gamertag = gamertag;
        }

        public static SignedInGamerCollection SignedInGamers
        {
            get { return _signedInGamers; }
        }

        public string Gamertag { get; }

        /// <summary>There is no profile (and no gamer picture) here, so this is null.</summary>
        public GamerProfile GetProfile()
        {
            return null;
        }
    }

    public class GamerProfile
    {
        public Stream GetGamerPicture()
        {
            return null;
        }
    }

    /// <summary>The gamers signed in on this machine: at most the one local gamer.</summary>
    public class SignedInGamerCollection : ReadOnlyCollection<SignedInGamer>
    {
        internal SignedInGamerCollection()
            : base(new List<SignedInGamer>())
        {
        }

        /// <summary>The local gamer for PlayerIndex.One once signed in; otherwise null.</summary>
        public SignedInGamer this[PlayerIndex index]
        {
            get
            {
                lock (Items)
                {
                    return index == PlayerIndex.One && Items.Count != 0 ? Items[0] : null;
                }
            }
        }

        internal bool TryAdd(SignedInGamer gamer)
        {
            lock (Items)
            {
                if (Items.Count != 0)
                {
                    return false;
                }
                Items.Add(gamer);
                return true;
            }
        }
    }

    public class SignedInGamer : Gamer
    {
        private SignedInGamer()
            : base("Player")
        {
            LeaderboardWriter = new LeaderboardWriter(this);
        }

        public static event EventHandler<SignedInEventArgs> SignedIn;

        public LeaderboardWriter LeaderboardWriter { get; }

        /// <summary>Signs the one local gamer in, once per run, and raises SignedIn.</summary>
        internal static void SignInLocalGamer()
        {
            SignedInGamer gamer = new SignedInGamer();
            if (SignedInGamers.TryAdd(gamer))
            {
                EventHandler<SignedInEventArgs> handler = SignedIn;
                if (handler != null)
                {
                    handler(null, new SignedInEventArgs(gamer));
                }
            }
        }

        /// <summary>No service defines achievements here, so the list is empty.</summary>
        public IAsyncResult BeginGetAchievements(AsyncCallback callback, object state)
        {
            return ServiceAsyncResult.Start(() => new AchievementCollection(new List<Achievement>()), callback, state);
        }

        public AchievementCollection EndGetAchievements(IAsyncResult result)
        {
            return ServiceAsyncResult.End<AchievementCollection>(result);
        }

        /// <summary>Completes; no service keeps the award.</summary>
        public IAsyncResult BeginAwardAchievement(string achievementKey, AsyncCallback callback, object state)
        {
            return ServiceAsyncResult.Start(() => null, callback, state);
        }

        public void EndAwardAchievement(IAsyncResult result)
        {
            ServiceAsyncResult.End<object>(result);
        }
    }

    /// <summary>Signs the local gamer in on its first Update.</summary>
    public class GamerServicesComponent : GameComponent
    {
        private bool _updated;

        public GamerServicesComponent(Game game)
            : base(game)
        {
        }

        public override void Update(GameTime gameTime)
        {
            if (!_updated)
            {
                _updated = true;
                SignedInGamer.SignInLocalGamer();
            }
            base.Update(gameTime);
        }
    }

    public class Achievement
    {
        public string Key { get; }

        public string Name { get; }

        public string Description { get; }

        public string HowToEarn { get; }

        public int GamerScore { get; }

        public bool IsEarned { get; }

        /// <summary>There are no achievement pictures here.</summary>
        public Stream GetPicture()
        {
            return null;
        }
    }

    public class AchievementCollection : ReadOnlyCollection<Achievement>
    {
        internal AchievementCollection(IList<Achievement> achievements)
            : base(achievements)
        {
        }
    }

    public enum LeaderboardKey
    {
        BestScoreLifeTime,
    }

    /// <summary>Names one board: a key and a game mode.</summary>
    public struct LeaderboardIdentity
    {
        private LeaderboardKey _key;
        private int _gameMode;

        public static LeaderboardIdentity Create(LeaderboardKey key, int gameMode)
        {
            LeaderboardIdentity identity = new LeaderboardIdentity();
            identity._key = key;
            identity._gameMode = gameMode;
            return identity;
        }
    }

    public class LeaderboardEntry
    {
        internal LeaderboardEntry(Gamer gamer, long rating)
        {
            Gamer = gamer;
            Rating = rating;
        }

        public Gamer Gamer { get; }

        public long Rating { get; set; }
    }

    /// <summary>The leaderboards of this run, held in memory.</summary>
    internal static class LeaderboardStore
    {
        private static readonly Dictionary<LeaderboardIdentity, List<LeaderboardEntry>> _boards =
            new Dictionary<LeaderboardIdentity, List<LeaderboardEntry>>();

        /// <summary>The gamer's own entry on that board, made on first use.</summary>
        public static LeaderboardEntry EntryFor(LeaderboardIdentity identity, Gamer gamer)
        {
            lock (_boards)
            {
                List<LeaderboardEntry> board = Board(identity);
                foreach (LeaderboardEntry entry in board)
                {
                    if (entry.Gamer == gamer)
                    {
                        return entry;
                    }
                }
                LeaderboardEntry created = new LeaderboardEntry(gamer, 0);
                board.Add(created);
                return created;
            }
        }

        /// <summary>A copy of the board, best rating first.</summary>
        public static List<LeaderboardEntry> Snapshot(LeaderboardIdentity identity)
        {
            lock (_boards)
            {
                List<LeaderboardEntry> copy = new List<LeaderboardEntry>();
                foreach (LeaderboardEntry entry in Board(identity))
                {
                    copy.Add(new LeaderboardEntry(entry.Gamer, entry.Rating));
                }
                copy.Sort((a, b) => b.Rating.CompareTo(a.Rating));
                return copy;
            }
        }

        private static List<LeaderboardEntry> Board(LeaderboardIdentity identity)
        {
            List<LeaderboardEntry> board;
            if (!_boards.TryGetValue(identity, out board))
            {
                board = new List<LeaderboardEntry>();
                _boards.Add(identity, board);
            }
            return board;
        }
    }

    public class LeaderboardWriter
    {
        private readonly Gamer _gamer;

        internal LeaderboardWriter(Gamer gamer)
        {
            _gamer = gamer;
        }

        /// <summary>The gamer's entry on that board; setting its Rating writes it.</summary>
        public LeaderboardEntry GetLeaderboard(LeaderboardIdentity identity)
        {
            return LeaderboardStore.EntryFor(identity, _gamer);
        }
    }

    /// <summary>One page of a board, read from the in-memory store.</summary>
    public class LeaderboardReader
    {
        private readonly LeaderboardIdentity _identity;
        private readonly int _pageSize;
        private int _pageStart;

        private LeaderboardReader(LeaderboardIdentity identity, int pageSize)
        {
            _identity = identity;
            _pageSize = Math.Max(1, pageSize);
        }

        public ReadOnlyCollection<LeaderboardEntry> Entries { get; private set; }

        public int TotalLeaderboardSize { get; private set; }

        public bool CanPageUp
        {
            get { return _pageStart > 0; }
        }

        public bool CanPageDown
        {
            get { return _pageStart + _pageSize < TotalLeaderboardSize; }
        }

        /// <summary>Reads the page around the pivot gamer (the first page when the gamer has no entry).</summary>
        public static IAsyncResult BeginRead(LeaderboardIdentity identity, Gamer pivotGamer, int pageSize,
            AsyncCallback callback, object state)
        {
            return ServiceAsyncResult.Start(() =>
            {
                LeaderboardReader reader = new LeaderboardReader(identity, pageSize);
                List<LeaderboardEntry> board = LeaderboardStore.Snapshot(identity);
                int pivot = board.FindIndex(e => e.Gamer == pivotGamer);
                reader._pageStart = pivot < 0 ? 0 : Math.Max(0, pivot - reader._pageSize / 2);
                reader.Load(board);
                return reader;
            }, callback, state);
        }

        public static LeaderboardReader EndRead(IAsyncResult result)
        {
            return ServiceAsyncResult.End<LeaderboardReader>(result);
        }

        public IAsyncResult BeginPageUp(AsyncCallback callback, object state)
        {
            return ServiceAsyncResult.Start(() =>
            {
                lock (this)
                {
                    _pageStart = Math.Max(0, _pageStart - _pageSize);
                    Load(LeaderboardStore.Snapshot(_identity));
                }
                return null;
            }, callback, state);
        }

        public void EndPageUp(IAsyncResult result)
        {
            ServiceAsyncResult.End<object>(result);
        }

        public IAsyncResult BeginPageDown(AsyncCallback callback, object state)
        {
            return ServiceAsyncResult.Start(() =>
            {
                lock (this)
                {
                    _pageStart += _pageSize;
                    Load(LeaderboardStore.Snapshot(_identity));
                }
                return null;
            }, callback, state);
        }

        public void EndPageDown(IAsyncResult result)
        {
            ServiceAsyncResult.End<object>(result);
        }

        private void Load(List<LeaderboardEntry> board)
        {
            TotalLeaderboardSize = board.Count;
            _pageStart = Math.Max(0, Math.Min(_pageStart, board.Count - 1));
            int count = Math.Max(0, Math.Min(_pageSize, board.Count - _pageStart));
            Entries = new ReadOnlyCollection<LeaderboardEntry>(board.GetRange(_pageStart, count));
        }
    }
}
