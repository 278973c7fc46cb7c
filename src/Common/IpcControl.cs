using System;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting.Lifetime;

namespace calvaVan.Common
{
    /// <summary>
    /// アプリ中、一つしか存在しないチャンネルを登録する
    /// </summary>
    public sealed class IpcControl
    {
        /// <summary>
        /// Serves as both the lock file name and the IPC port name, so two processes meet only when
        /// they use the same value.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Becomes true only when Open has created and locked the stream; Close does nothing while
        /// it is false.
        /// </summary>
        private bool _enable;
        private readonly string _lockTemp = Path.GetTempPath();
        private readonly object _lock = new object();
        private FileStream _lockStream = null;
        private ObjRef _channel = null;
        private readonly string _lockFile;

        public IpcControl(string appName)
        {
            // A null name throws; an empty name is accepted and gives a lock file named ".lock".
            Name = appName ?? throw new Exception("appName はnullに出来ません.");
            // For example, the name "app" gives "app.lock" inside the temp folder.
            _lockFile = Path.Combine(_lockTemp, Name + ".lock");
        }

        public bool Open()
        {
            try
            {
                // The stream stays exclusive until Close, and Lock holds it against other processes.
                // That is what makes a second Open fail; a file left by a crashed instance still opens.
                _lockStream = new FileStream(_lockFile, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                //同一プロセスで二つ以上実行されないよう対策.
                _lockStream.Lock(0, 0);
                // Reached only when both opening and locking succeeded; any failure is written to
                // the console and leaves the result false.
                _enable = true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }

            return _enable;
        }

        public void Close()
        {
            if (!_enable) return;

            try
            {
                // The stream is closed before File.Delete because its FileShare.None handle would
                // make the delete fail.
                if (File.Exists(_lockFile))
                {
                    _lockStream?.Close();
                    _lockStream?.Dispose();
                    File.Delete(_lockFile);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
            finally
            {
                // Cleared even when closing or deleting failed, so SetChannel throws until Open
                // runs again.
                _lockStream = null;
                _channel = null;
            }
            GC.SuppressFinalize(this);
        }

        public void SetChannel(MarshalByRefObject obj)
        {
            // Open has to be called first, because this check is made on the stream.
            if (_lockStream == null)
            {
                throw new Exception("Open を開始してください.");
            }
            try
            {
                //通信タイムアウト値の設定
                LifetimeServices.LeaseTime = TimeSpan.Zero;
                // These are AppDomain-wide lifetime settings, and a zero lease time gives remoted
                // objects an unlimited lifetime.
                LifetimeServices.RenewOnCallTime = TimeSpan.Zero;

                //IPCチャンネルの作成
                IpcChannel channel = new IpcChannel(Name);
                //チャンネルへ登録
                ChannelServices.RegisterChannel(channel, false);
                //RemotingObjectクラスのインスタンスをリモートオブジェクトとして登録する。
                Type type = obj.GetType();
                _channel = RemotingServices.Marshal(obj, type.Name, type);
            }
            catch (Exception)
            {
            }
            finally
            {
            }
        }

        public T GetChannel<T>(string objectName)
        {
            // Connections made through this instance are serialised by _lock.
            lock (_lock)
            {
                try
                {
                    // Connect only creates a proxy without contacting the server, so a non-null
                    // result does not show that the other instance is running; a failure shows up
                    // on the first call through the proxy.
                    return (T)RemotingServices.Connect(typeof(T), "ipc://" + Name + "/" + objectName);
                }
                catch (Exception)
                {
                    // On an exception, returns null for reference types.
                    return default(T);
                }
            }
        }
    }
}
