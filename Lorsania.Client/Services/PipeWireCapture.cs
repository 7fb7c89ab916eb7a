using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Lorsania.Client.Localization;

namespace Lorsania.Client.Services;

/// <summary>
/// Grabación nativa de pantalla en Wayland vía PipeWire. Los cuadros se capturan con la API pw_stream
/// de libpipewire y se pasan por tubo a ffmpeg, que los codifica en H.264 / yuv420p.
/// </summary>
internal sealed partial class PipeWireCapture : IDisposable
{
    /// <summary>
    /// Frame rate declared to ffmpeg for the raw input; it is also the default rate offered in the
    /// EnumFormat POD.
    /// </summary>
    public const int Fps = 30;
    private const int FormatTimeoutSeconds = 15;

    // ── Estado del lado nativo (hilo del bucle) ─────────────────────────────────
    private static bool _initialized;
    /// <summary>
    /// Guards _latest, _width, _height and _format, which the PipeWire loop thread writes and the
    /// writer thread reads.
    /// </summary>
    private readonly object _frameLock = new();
    private readonly ManualResetEventSlim _formatKnown = new(false);
    /// <summary>
    /// The callback delegates are kept in fields so the GC cannot collect them while native code
    /// still holds their function pointers.
    /// </summary>
    private VoidCallback _processCallback;
    private StateCallback _stateCallback;
    private ParamCallback _paramCallback;
    private nint _mainLoop;
    private nint _stream;
    private nint _events;
    private nint _podMemory;
    private nint _podArray;

    // ── Hilos y ffmpeg ──────────────────────────────────────────────────────────
    private Thread _loopThread;
    private Thread _writerThread;
    private Process _ffmpeg;
    private Stream _ffmpegInput;
    private byte[] _latest;
    private bool _hasFrame;
    private int _width;
    private int _height;
    private int _format;
    /// <summary>
    /// Volatile because the writer and loop threads read these flags that other threads set.
    /// </summary>
    private volatile bool _stopWriter;
    private volatile bool _failed;
    private string _streamError;
    /// <summary>
    /// Set to 1 on the first Dispose call; Interlocked.Exchange makes any later call return at
    /// once.
    /// </summary>
    private int _disposed;

    /// <summary>Fallo de la captura o del codificador, mientras se graba.</summary>
    public event Action<string> Failed;

    /// <summary>
    /// Conecta el stream de PipeWire, espera el formato negociado y prepara el proceso ffmpeg con el
    /// tamaño real, sin arrancarlo. El invocador lo arranca y, tras el warmup, llama a
    /// <see cref="BeginFeeding"/>.
    /// </summary>
    /// <returns>El proceso ffmpeg configurado, aún sin arrancar.</returns>
    public async Task<Process> StartAsync(uint nodeId, string ffmpegPath, string outputPath)
    {
        // RunContinuationsAsynchronously stops the awaiting code from resuming on the PipeWire
        // loop thread when the loop thread completes the task.
        var loopReady = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        _loopThread = new Thread(() => LoopThread(nodeId, loopReady)) { IsBackground = true, Name = "pipewire-loop" };
        _loopThread.Start();

        // A false result means the loop thread could not connect. _streamError may then hold the
        // reason.
        if (!await loopReady.Task)
        {
            throw new InvalidOperationException(Loc.T("Rec_PipeWireConnect", _streamError ?? "?"));
        }

        // The wait blocks a thread, so it runs on the thread pool. On timeout the loop is stopped
        // before the exception is thrown.
        if (!await Task.Run(() => _formatKnown.Wait(TimeSpan.FromSeconds(FormatTimeoutSeconds))))
        {
            Dispose();
            throw new InvalidOperationException(Loc.T("Rec_PipeWireNoFormat", FormatTimeoutSeconds, _streamError ?? ""));
        }

        // Maps the negotiated SPA video format id to an ffmpeg pixel format. All four formats are
        // 4 bytes per pixel, which matches the row size used in OnProcess. Unknown ids fall back
        // to bgr0.
        var pixFmt = _format switch
        {
            8 => "bgr0",       // BGRx: B,G,R sobre bytes 0,1,2; el cuarto byte no se usa
            12 => "bgra",
            7 => "rgb0",
            11 => "rgba",
            _ => "bgr0"
        };

        _ffmpeg = new Process
        {
            StartInfo = new ProcessStartInfo
            {
                FileName = ffmpegPath,
                Arguments = $"-hide_banner -nostats -f rawvideo -pix_fmt {pixFmt} -s {_width}x{_height} -framerate {Fps} -i - " +
                    $"-c:v libx264 -preset ultrafast -pix_fmt yuv420p -y \"{outputPath}\"",
                RedirectStandardInput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true
            }
        };
        // Lets the caller watch the Exited event of the process it starts.
        _ffmpeg.EnableRaisingEvents = true;
        return _ffmpeg;
    }

    /// <summary>Solo llamar cuando ffmpeg haya pasado el warmup. A partir de aquí hay un hilo escribiendo.</summary>
    public void BeginFeeding()
    {
        // Call only after the caller has started the process; StandardInput exists only once it is
        // running.
        _ffmpegInput = _ffmpeg.StandardInput.BaseStream;
        _writerThread = new Thread(WriterLoop) { IsBackground = true, Name = "pipewire-writer" };
        _writerThread.Start();
    }

    /// <summary>Cierra la entrada de ffmpeg (fin de grabación). El proceso ffmpeg lo gestiona el invocador.</summary>
    public void FinishInput()
    {
        _stopWriter = true;
        // The join is bounded to 5 seconds so a stuck pipe write cannot hang the end of recording.
        _writerThread?.Join(TimeSpan.FromSeconds(5));
        try { _ffmpegInput?.Flush(); } catch { /* ignorada */ }
        try { _ffmpeg?.StandardInput.Close(); } catch { /* ignorada */ }
    }

    public void Dispose()
    {
        if (Interlocked.Exchange(ref _disposed, 1) == 1)
        {
            return;
        }

        // Setting this first also stops Fail from raising Failed during teardown.
        _stopWriter = true;
        try
        {
            if (_mainLoop != nint.Zero)
            {
                // Quitting makes pw_main_loop_run return on the loop thread, which then does the
                // native cleanup.
                Native.pw_main_loop_quit(_mainLoop);
            }
        }
        catch { /* ignorada */ }

        _loopThread?.Join(TimeSpan.FromSeconds(5));
    }

    /// <summary>
    /// Hilo del bucle de PipeWire: conecta el stream de captura al nodo del portal, avisa por
    /// <paramref name="loopReady"/> y atiende el stream hasta que Dispose para el bucle.
    /// </summary>
    private void LoopThread(uint nodeId, TaskCompletionSource<bool> loopReady)
    {
        try
        {
            lock (InitLock)
            {
                // pw_init is called once for the whole process, whatever the number of recordings.
                if (!_initialized)
                {
                    Native.pw_init(nint.Zero, nint.Zero);
                    _initialized = true;
                }
            }

            _mainLoop = Native.pw_main_loop_new(nint.Zero);
            if (_mainLoop == nint.Zero)
            {
                _streamError = "pw_main_loop_new";
                return;
            }

            _stateCallback = OnState;
            _paramCallback = OnParam;
            _processCallback = OnProcess;

            // pw_stream_events: the version word, then eleven function pointers (destroy,
            // state_changed, control_info, io_changed, param_changed, add_buffer, remove_buffer,
            // process, drained, command, trigger_done). Unused entries stay null.
            int eventsSize = 8 + 11 * nint.Size;
            _events = Marshal.AllocHGlobal(eventsSize);
            Marshal.Copy(new byte[eventsSize], 0, _events, eventsSize);
            Marshal.WriteInt32(_events, 0, 2);  // PW_VERSION_STREAM_EVENTS
            Marshal.WriteIntPtr(_events, 8 + 1 * nint.Size, Marshal.GetFunctionPointerForDelegate(_stateCallback));
            Marshal.WriteIntPtr(_events, 8 + 4 * nint.Size, Marshal.GetFunctionPointerForDelegate(_paramCallback));
            Marshal.WriteIntPtr(_events, 8 + 7 * nint.Size, Marshal.GetFunctionPointerForDelegate(_processCallback));

            // The stream takes ownership of the properties.
            var props = Native.pw_properties_new_string("media.type=Video media.category=Capture media.role=Screen");
            _stream = Native.pw_stream_new_simple(Native.pw_main_loop_get_loop(_mainLoop), "lorsania-screen", props, _events, nint.Zero);
            if (_stream == nint.Zero)
            {
                _streamError = "pw_stream_new_simple";
                return;
            }

            // pw_stream_connect takes an array of POD pointers; here it holds the one EnumFormat.
            var pod = BuildEnumFormat();
            _podMemory = Marshal.AllocHGlobal(pod.Length);
            Marshal.Copy(pod, 0, _podMemory, pod.Length);
            _podArray = Marshal.AllocHGlobal(nint.Size);
            Marshal.WriteIntPtr(_podArray, _podMemory);

            // SPA_DIRECTION_INPUT (0); AUTOCONNECT (1) | MAP_BUFFERS (4), since OnProcess reads
            // spa_data.data directly.
            int result = Native.pw_stream_connect(_stream, 0, nodeId, 1 | 4, _podArray, 1);
            if (result < 0)
            {
                _streamError = $"pw_stream_connect: {result}";
                return;
            }

            loopReady.TrySetResult(true);
            Native.pw_main_loop_run(_mainLoop);
        }
        catch (DllNotFoundException)
        {
            _streamError = Loc.T("Rec_PipeWireMissing");
        }
        catch (Exception ex)
        {
            _streamError = ex.Message;
        }
        finally
        {
            if (_stream != nint.Zero)
            {
                Native.pw_stream_disconnect(_stream);
                Native.pw_stream_destroy(_stream);
                _stream = nint.Zero;
            }

            if (_mainLoop != nint.Zero)
            {
                Native.pw_main_loop_destroy(_mainLoop);
                _mainLoop = nint.Zero;
            }

            if (_events != nint.Zero) { Marshal.FreeHGlobal(_events); _events = nint.Zero; }
            if (_podArray != nint.Zero) { Marshal.FreeHGlobal(_podArray); _podArray = nint.Zero; }
            if (_podMemory != nint.Zero) { Marshal.FreeHGlobal(_podMemory); _podMemory = nint.Zero; }

            // Completed only after the cleanup, so a caller that disposes on a failed start never
            // meets a half-freed loop. After a successful connect this does nothing.
            loopReady.TrySetResult(false);
        }
    }

    /// <summary>
    /// Hilo escritor: entrega a ffmpeg el último cuadro a <see cref="Fps"/> cuadros por segundo,
    /// repitiendo el anterior cuando la pantalla no cambia.
    /// </summary>
    private void WriterLoop()
    {
        var clock = Stopwatch.StartNew();
        long ticks = 0;
        byte[] frame = null;

        while (!_stopWriter)
        {
            lock (_frameLock)
            {
                // Copied under the lock and written outside it, so a slow pipe never holds up the
                // PipeWire loop.
                if (_hasFrame)
                {
                    frame ??= new byte[_latest.Length];
                    Buffer.BlockCopy(_latest, 0, frame, 0, frame.Length);
                }
            }

            if (frame != null)
            {
                try
                {
                    _ffmpegInput.Write(frame, 0, frame.Length);
                }
                catch (Exception ex)
                {
                    Fail(Loc.T("Rec_PipeWireWrite", ex.Message));
                    return;
                }
            }

            // Paced against the clock, so a late write is caught up and the video keeps real time.
            ticks++;
            var wait = TimeSpan.FromSeconds((double)ticks / Fps) - clock.Elapsed;
            if (wait > TimeSpan.Zero)
            {
                Thread.Sleep(wait);
            }
        }
    }

    private void OnState(nint data, int oldState, int state, nint error)
    {
        // The state codes are PipeWire stream states: -1 is error and 0 is unconnected.
        if (state == -1)                    // PW_STREAM_STATE_ERROR
        {
            _streamError = error != nint.Zero ? Marshal.PtrToStringUTF8(error) : "error";
        }

        // Before the format is known, a loss is reported through the StartAsync timeout instead of
        // through Failed.
        if (_formatKnown.IsSet && (state == -1 || state == 0))   // error o desconectado
        {
            Fail(Loc.T("Rec_PipeWireLost", _streamError ?? ""));
        }
    }

    private void OnParam(nint data, uint id, nint param)
    {
        // Only the negotiated Format param (id 4) is parsed; any other param is ignored.
        if (id != 4 || param == nint.Zero)  // SPA_PARAM_Format
        {
            return;
        }

        int width = 0, height = 0, format = 0;
        // The first word of the POD is its body size, which does not include the 8-byte header.
        // The end of the properties is therefore at 8 + size.
        int valueSize = Marshal.ReadInt32(param, 0);
        int pos = 16;                       // objeto SPA: 8 cabecera (size:4 type:4) + 8 cuerpo (tipo:4 id:4)
        int limit = 8 + valueSize;

        while (pos + 16 <= limit)           // propiedad SPA: 16 cabecera + valor
        {
            uint key = (uint)Marshal.ReadInt32(param, pos);
            int childSize = Marshal.ReadInt32(param, pos + 8);
            // Type 19 is Choice. A choice body has 16 bytes before its first value, so the value
            // is read 16 bytes further on.
            int valBase = Marshal.ReadInt32(param, pos + 12) == 19 ? pos + 32 : pos + 16;   // en una elección (SPA_TYPE_Choice) el valor va tras su cuerpo

            if (key == 0x20001)             // SPA_FORMAT_VIDEO_format
            {
                format = Marshal.ReadInt32(param, valBase);
            }
            else if (key == 0x20003)        // SPA_FORMAT_VIDEO_size
            {
                width = Marshal.ReadInt32(param, valBase);
                height = Marshal.ReadInt32(param, valBase + 4);
            }

            // Property values are padded to 8 bytes. For example, a childSize of 12 moves pos
            // forward by 16 + 16 = 32.
            pos += 16 + Align8(childSize);
        }

        // A Format without a usable size is ignored, and the wait in StartAsync keeps going.
        if (width <= 0 || height <= 0)
        {
            return;
        }

        // ffmpeg was started with a fixed size and format, so any later renegotiation to different
        // values is treated as a failure.
        if (_formatKnown.IsSet)
        {
            if (width != _width || height != _height || format != _format)
            {
                Fail(Loc.T("Rec_PipeWireFormatChanged", $"{_width}x{_height}", $"{width}x{height}"));
            }
            return;
        }

        lock (_frameLock)
        {
            _width = width;
            _height = height;
            _format = format;
            // Four bytes per pixel. For example, 1920×1080 gives a 8,294,400-byte frame buffer.
            _latest = new byte[width * 4 * height];
        }

        // Set only after the fields are written, so StartAsync reads settled values.
        _formatKnown.Set();
    }

    private void OnProcess(nint data)
    {
        var pwBuffer = Native.pw_stream_dequeue_buffer(_stream);
        if (pwBuffer == nint.Zero)
        {
            return;
        }

        try
        {
            var spaBuffer = Marshal.ReadIntPtr(pwBuffer);
            // Reads n_datas from the spa_buffer. A buffer with no data planes is requeued without
            // being copied.
            if (Marshal.ReadInt32(spaBuffer, 4) < 1)
            {
                return;
            }

            var datasPtr = Marshal.ReadIntPtr(spaBuffer, 16);
            var ptr = Marshal.ReadIntPtr(datasPtr, 24);     // spa_data.data
            var chunk = Marshal.ReadIntPtr(datasPtr, 32);   // spa_data.chunk

            if (ptr == nint.Zero || chunk == nint.Zero)
            {
                return;
            }

            int offset = Marshal.ReadInt32(chunk, 0);
            int size = Marshal.ReadInt32(chunk, 4);
            int stride = Marshal.ReadInt32(chunk, 8);

            // Empty or corrupt chunks are skipped, and the previous frame stays in _latest.
            if (size <= 0 || stride <= 0)
            {
                return;
            }

            lock (_frameLock)
            {
                // Frames that arrive before the format is known have nowhere to go, so they are
                // dropped.
                if (_latest == null)
                {
                    return;
                }

                int rowBytes = _width * 4;
                for (int y = 0; y < _height && y * stride + rowBytes <= size; y++)
                {
                    // Copies row by row because the stride may be larger than width×4 because of
                    // row padding. Only rows inside the chunk are copied; the rest keep the
                    // previous frame.
                    Marshal.Copy(ptr + offset + y * stride, _latest, y * rowBytes, rowBytes);
                }

                _hasFrame = true;
            }
        }
        finally
        {
            // Every dequeued buffer must be handed back, including on the early returns, or the
            // stream runs out of buffers.
            Native.pw_stream_queue_buffer(_stream, pwBuffer);
        }
    }

    private void Fail(string message)
    {
        // Failed is raised at most once, and never after a stop has been requested.
        if (_failed || _stopWriter)
        {
            return;
        }

        _failed = true;
        Failed?.Invoke(message);
    }

    /// <summary>
    /// Rounds up to a multiple of 8. For example, 12 becomes 16 and 16 stays 16.
    /// </summary>
    private static int Align8(int n) => (n + 7) & ~7;

    // ── POD del EnumFormat ─────────────────────────────────────────────────────

    /// <summary>
    /// Construye el POD del objeto SPA_PARAM_EnumFormat: vídeo raw en BGRx, BGRA, RGBx o RGBA, tamaño
    /// entre 1×1 y 8192×8192 y framerate entre 0 y 1000 fps, con <see cref="Fps"/> fps por defecto.
    /// </summary>
    private static byte[] BuildEnumFormat()
    {
        var ms = new MemoryStream();
        var w = new BinaryWriter(ms);

        // mediaType = video
        Prop(w, 1, 2);
        // mediaSubtype = raw
        Prop(w, 2, 1);
        // format: elección (Enum) de tipo Id, por defecto BGRx
        PropChoice(w, 0x20001, 3, 4, 3, new uint[] { 8, 8, 12, 7, 11 });
        // size: rango de rectángulos, por defecto 1280×800, mínimo 1×1, máximo 8192×8192
        PropChoice(w, 0x20003, 1, 8, 10, new uint[] { 1280, 800, 1, 1, 8192, 8192 });
        // framerate: rango de fracciones, por defecto 30/1, mínimo 0/1, máximo 1000/1
        PropChoice(w, 0x20004, 1, 8, 11, new uint[] { 30, 1, 0, 1, 1000, 1 });

        var properties = ms.ToArray();

        // Objeto POD: tamaño total = cuerpo (8) + propiedades; tipo Object (15), objeto Format, id EnumFormat (3).
        var framed = new MemoryStream();
        var fw = new BinaryWriter(framed);
        // The size counts the 8-byte object body (type and id) plus the properties, but not this
        // 8-byte header.
        fw.Write((uint)(8 + properties.Length));
        fw.Write(15u);
        fw.Write(0x40003u);
        fw.Write(3u);
        fw.Write(properties);

        return framed.ToArray();
    }

    private static void Prop(BinaryWriter w, uint key, uint id)
    {
        w.Write(key); w.Write(0u);
        // An Id property: the key, flags 0, then a 4-byte value of type 3 (Id), padded with a zero
        // word to 8 bytes.
        w.Write(4u); w.Write(3u); w.Write(id); w.Write(0u);
    }

    private static void PropChoice(BinaryWriter w, uint key, uint choiceType, uint childSize, uint childType, uint[] values)
    {
        // The choice body (type, flags, child size, child type) takes 16 bytes, followed by the
        // values, 4 bytes each: a rectangle or fraction child takes two of them. The first child
        // is the default.
        int valSize = 16 + values.Length * sizeof(uint);
        w.Write(key); w.Write(0u);
        w.Write((uint)valSize); w.Write(19u);
        w.Write(choiceType); w.Write(0u); w.Write(childSize); w.Write(childType);
        foreach (var v in values)
        {
            w.Write(v);
        }

        // For example, 5 format Ids give 16 + 20 = 36 bytes, so 4 zero bytes pad it to 40.
        for (int i = valSize; i < Align8(valSize); i++) // padding a 8
        {
            w.Write((byte)0);
        }
    }

    // ── Interop mínima de libpipewire ───────────────────────────────────────────
    private static readonly object InitLock = new();

    private static class Native
    {
        private const string Lib = "libpipewire-0.3.so.0";

        [DllImport(Lib)] public static extern void pw_init(nint argc, nint argv);
        [DllImport(Lib)] public static extern nint pw_main_loop_new(nint props);
        [DllImport(Lib)] public static extern nint pw_main_loop_get_loop(nint loop);
        [DllImport(Lib)] public static extern int pw_main_loop_run(nint loop);
        [DllImport(Lib)] public static extern int pw_main_loop_quit(nint loop);
        [DllImport(Lib)] public static extern void pw_main_loop_destroy(nint loop);
        [DllImport(Lib)] public static extern nint pw_properties_new_string([MarshalAs(UnmanagedType.LPUTF8Str)] string s);
        [DllImport(Lib)] public static extern nint pw_stream_new_simple(nint loop, [MarshalAs(UnmanagedType.LPUTF8Str)] string name, nint props, nint events, nint data);
        [DllImport(Lib)] public static extern int pw_stream_connect(nint stream, int direction, uint target, uint flags, nint paramsArray, uint count);
        [DllImport(Lib)] public static extern nint pw_stream_dequeue_buffer(nint stream);
        [DllImport(Lib)] public static extern int pw_stream_queue_buffer(nint stream, nint buffer);
        [DllImport(Lib)] public static extern int pw_stream_disconnect(nint stream);
        [DllImport(Lib)] public static extern void pw_stream_destroy(nint stream);
    }

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void VoidCallback(nint data);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void StateCallback(nint data, int oldState, int state, nint error);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void ParamCallback(nint data, uint id, nint param);
}
