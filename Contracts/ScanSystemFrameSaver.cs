using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Contracts
{
    /// <summary>
    /// Ассинхронный процесс сохранения кадров в файлы полной структуры кадра (изображения, аннотации, гаммы и тд) и
    /// затем сохранения файлов результатов обработки полной структуры кадра (трехмерная реконструкция объекта и тд)
    /// </summary>
    public class ScanSystemFrameSaver
    {
        /// <summary>
        /// Очередь сохраняемых кадров
        /// </summary>
        private List<Tuple<ISavedFrame, string>> _frameslist;
        /// <summary>
        /// Список результатов сохранения кадров
        /// </summary>
        private List<object> _postprocessdatalist;
        
        /// <summary>
        /// Был ли запущен автомат?
        /// </summary>
        private bool _isstarted;

        /// <summary>
        /// Объект события, сигнализирующий о завершении цикла сохранения кадров
        /// </summary>
        private ManualResetEvent _waitstophandler;

        /// <summary>
        /// Процедура обработки полных данных кадров
        /// </summary>
        private Action<List<object>> _postprocesshandler;

        /// <summary>
        /// Признак того, что нужно сохранять в многопоточном параллельном режиме
        /// </summary>
        bool _isparallel = false;

        public event Events.ErrorRaisedEventHandler ErrorRaised;

        public ScanSystemFrameSaver() : this(null, false, "")
        { }
        private string _postprocessfilename = "";
        private object _locker = new object();
        public ScanSystemFrameSaver(Action<List<object>> postprocesshandler, bool isparallel = false, string postprocessfilename = "")
        {
            _postprocesshandler = postprocesshandler;
            _frameslist = new List<Tuple<ISavedFrame, string>>();
            _postprocessdatalist = new List<object>();
            _isparallel = isparallel;
            _postprocessfilename = postprocessfilename;
        }

        /// <summary>
        /// Запускает процесс сохранения кадров*<seealso cref="Process"/>
        /// </summary>
        public void Start()
        {
            if (_isstarted)
                return;
            _isstarted = true;
            _waitstophandler = new ManualResetEvent(false);
            Thread t = new Thread(Process);
            t.Start();
        }

        /// <summary>
        /// Добавляет сохраняемый кадр в очередь на сохранение
        /// </summary>
        /// <param name="frame">Составляемая картина видимости поверхностей, которая экспортирует функцию Save</param>
        /// <param name="path">Полный путь к сохраняемому файлу кадра видимости</param>
        public void SetFrame(ISavedFrame frame, string path)
        {
            // Frames given before Start or after Stop are dropped silently and never disposed.
            lock (_locker)
            {
                if (!_isstarted)
                    return;
                _frameslist.Add(new Tuple<ISavedFrame, string>(frame, path));
            }
        }

        /// <summary>
        /// Останавливает процесс сохранения кадров
        /// </summary>
        public void Stop()
        {
            // Blocks until the worker has saved every queued frame, then hands the results to the
            // post-processing handler on the calling thread.
            if (!_isstarted)
                return;
            _isstarted = false;

            _waitstophandler.WaitOne();
            // The file name goes in front of the results as element 0, so the handler must expect
            // a string first when one was given.
            if (_postprocessfilename != "")
                if (_postprocessdatalist != null)
                    _postprocessdatalist.Insert(0, _postprocessfilename);
            _postprocesshandler?.Invoke(_postprocessdatalist);
            // The list is cleared after the handler returns, so a handler that keeps the reference
            // sees it empty.
            _postprocessdatalist.Clear();
            _waitstophandler.Dispose();
        }

        /// <summary>
        /// Цикл перебора элементов очереди кадров и их сохранения
        /// </summary>
        private void Process()
        {
            // Leaves only when the queue is found empty after Stop, so frames queued before Stop
            // are still saved.
            while (true)
            {
                List<Tuple<ISavedFrame, string>> frames = new List<Tuple<ISavedFrame, string>>();
                int frameslistcount = 0;
                bool isstarted = true;
                lock (_locker)
                {
                    isstarted = _isstarted;
                    frameslistcount = _frameslist.Count;
                    if (frameslistcount > 0)
                    {
                        // Frames are copied out under the lock and saved outside it, so SetFrame
                        // is not held up by slow saves.
                        frames = new List<Tuple<ISavedFrame, string>>(_frameslist);
                        _frameslist.Clear();
                    }
                }
                frameslistcount = frames.Count;
                if (frameslistcount > 0)
                {
                    if (_isparallel)
                    {
                        // In parallel mode the order of results in the post-processing list does
                        // not follow queue order.
                        Parallel.ForEach(frames, (f) => Save(f));
                    }
                    else
                    {
                        for (int i = 0; i < frameslistcount; i++)
                        {
                            Save(frames[i]);
                        }
                    }
                }
                else
                {
                    if (!isstarted)
                        break;
                }
                // Polling delay of 50 ms; it also sets the latency between SetFrame and the save
                // starting.
                Thread.Sleep(50);

            }
            try
            {
                _waitstophandler.Set();
            }
            catch { }

        }

        /// <summary>
        /// A failed save raises ErrorRaised and adds nothing to the results; the frame is disposed
        /// either way.
        /// </summary>
        private void Save(Tuple<ISavedFrame, string> f)
        {
            try
            {
                // Save of a null frame throws and is reported as a save error.
                object retobj = f.Item1.Save(f.Item2);
                lock (_locker)
                {
                    _postprocessdatalist.Add(retobj);
                }
            }
            catch (Exception e)
            {
                ErrorRaised?.Invoke(this, new ErrorRaisedEventArgs("Ошибка сохранения кадра: {0}", e.Message));
            }
            if (f.Item1 != null)
                if (f.Item1 is IDisposable)
                    (f.Item1 as IDisposable).Dispose();
        }

    }
}
