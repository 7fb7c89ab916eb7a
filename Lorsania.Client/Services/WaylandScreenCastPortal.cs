/*
 * Gets a PipeWire node id for screen capture by running the desktop portal's ScreenCast handshake
 * over the session D-Bus. NegotiateAsync opens the connection held in _connection, then calls
 * CreateSession, SelectSources and Start in that order. Each call goes through
 * CallWithResponseAsync, which waits for the Request Response signal that carries the real result.
 * The session handle from CreateSession is kept in _sessionHandle so that CloseAsync can send
 * Session.Close and release the connection. A non-zero response code becomes an exception with a
 * localized message naming the failed step.
 */
using Lorsania.Client.Localization;
using Tmds.DBus.Protocol;

namespace Lorsania.Client.Services;

/// <summary>
/// Negocia una fuente de captura por el portal de escritorio ScreenCast
/// (<c>org.freedesktop.portal.Desktop</c>) sobre <see cref="Connection"/>.
/// </summary>
public class WaylandScreenCastPortal
{
    private const string BusName = "org.freedesktop.portal.Desktop";
    private const string PortalObjectPath = "/org/freedesktop/portal/desktop";
    private const string ScreenCastInterface = "org.freedesktop.portal.ScreenCast";
    private const string RequestInterface = "org.freedesktop.portal.Request";
    private const string SessionInterface = "org.freedesktop.portal.Session";

    /// <summary>
    /// Shared by every step; it is non-null only between NegotiateAsync and CloseAsync.
    /// </summary>
    private Connection? _connection;
    private ObjectPath? _sessionHandle;

    /// <summary>
    /// Ejecuta el handshake CreateSession → SelectSources → Start y
    /// devuelve el id del PipeWire node listo para capturar. Muestra
    /// el selector de fuente del escritorio.
    /// </summary>
    public async Task<uint> NegotiateAsync(CancellationToken ct)
    {
        // A session negotiated before on this instance is closed first, so its connection is not
        // left behind.
        await CloseAsync();
        _connection = new Connection(Address.Session);
        await _connection.ConnectAsync();

        // A fresh GUID-based token for each call keeps the object paths the portal builds from it
        // distinct from earlier requests.
        var sessionToken = "lorsania_" + Guid.NewGuid().ToString("N");
        var sessionHandle = await CreateSessionAsync(sessionToken, ct);
        // Stored before the later steps so that CloseAsync can still close the session if
        // SelectSources or Start throws.
        _sessionHandle = sessionHandle;

        await SelectSourcesAsync(sessionHandle, ct);
        return await StartAsync(sessionHandle, ct);
    }

    /// <summary>
    /// Cierra la sesión del portal y libera la conexión D-Bus.
    /// </summary>
    public async Task CloseAsync()
    {
        // Nothing to close if negotiation never produced a session; the connection is still
        // released.
        if (_connection is null || _sessionHandle is not { } handle)
        {
            // A connection can exist without a handle when CreateSession failed.
            _connection?.Dispose();
            _connection = null;
            return;
        }
        try
        {
            var writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: BusName,
                path: handle.ToString(),
                @interface: SessionInterface,
                member: "Close");
            await _connection.CallMethodAsync(writer.CreateMessage());
        }
        finally
        {
            // Runs even if the Close call throws, so the connection is released and the fields are
            // cleared before the exception propagates.
            _connection.Dispose();
            _connection = null;
            _sessionHandle = null;
        }
    }

    private async Task<ObjectPath> CreateSessionAsync(string sessionToken, CancellationToken ct)
    {
        // The portal derives the Request object path from handle_token, and CallWithResponseAsync
        // listens on that same path.
        var handleToken = "lorsania_" + Guid.NewGuid().ToString("N");

        var (responseCode, results) = await CallWithResponseAsync(
            handleToken,
            ct,
            (ref MessageWriter writer) =>
            {
                writer.WriteMethodCallHeader(
                    destination: BusName,
                    path: PortalObjectPath,
                    @interface: ScreenCastInterface,
                    member: "CreateSession",
                    signature: "a{sv}");
                var arrayStart = writer.WriteDictionaryStart();
                writer.WriteDictionaryEntryStart();
                writer.WriteString("handle_token");
                writer.WriteVariantString(handleToken);
                writer.WriteDictionaryEntryStart();
                writer.WriteString("session_handle_token");
                writer.WriteVariantString(sessionToken);
                writer.WriteDictionaryEnd(arrayStart);
            });

        ThrowIfNotSuccess(responseCode, "CreateSession");
        // If the key is missing, the dictionary lookup throws KeyNotFoundException.
        var handleString = results["session_handle"].GetString()!;
        return new ObjectPath(handleString);
    }

    private async Task SelectSourcesAsync(ObjectPath sessionHandle, CancellationToken ct)
    {
        var handleToken = "lorsania_" + Guid.NewGuid().ToString("N");

        var (responseCode, _) = await CallWithResponseAsync(
            handleToken,
            ct,
            (ref MessageWriter writer) =>
            {
                writer.WriteMethodCallHeader(
                    destination: BusName,
                    path: PortalObjectPath,
                    @interface: ScreenCastInterface,
                    member: "SelectSources",
                    signature: "oa{sv}");
                // Matches the "o" at the start of the signature and must come before the options
                // dictionary.
                writer.WriteObjectPath(sessionHandle);
                var arrayStart = writer.WriteDictionaryStart();
                writer.WriteDictionaryEntryStart();
                writer.WriteString("handle_token");
                writer.WriteVariantString(handleToken);
                writer.WriteDictionaryEntryStart();
                writer.WriteString("types");
                writer.WriteVariantUInt32(1); // 1 = Monitor
                writer.WriteDictionaryEntryStart();
                writer.WriteString("cursor_mode");
                writer.WriteVariantUInt32(2); // 2 = Embedded
                writer.WriteDictionaryEnd(arrayStart);
            });

        ThrowIfNotSuccess(responseCode, "SelectSources");
    }

    private async Task<uint> StartAsync(ObjectPath sessionHandle, CancellationToken ct)
    {
        var handleToken = "lorsania_" + Guid.NewGuid().ToString("N");

        var (responseCode, results) = await CallWithResponseAsync(
            handleToken,
            ct,
            (ref MessageWriter writer) =>
            {
                writer.WriteMethodCallHeader(
                    destination: BusName,
                    path: PortalObjectPath,
                    @interface: ScreenCastInterface,
                    member: "Start",
                    signature: "osa{sv}");
                // parent_window vacío.
                writer.WriteObjectPath(sessionHandle);
                writer.WriteString("");
                var arrayStart = writer.WriteDictionaryStart();
                writer.WriteDictionaryEntryStart();
                writer.WriteString("handle_token");
                writer.WriteVariantString(handleToken);
                writer.WriteDictionaryEnd(arrayStart);
            });

        ThrowIfNotSuccess(responseCode, "Start");
        // "streams" holds (node id, properties) pairs; the node id of the first stream is
        // returned, so streams [(42, {...})] gives 42. An empty array throws.
        return results["streams"].GetArray<VariantValue>()[0].GetItem(0).GetUInt32();
    }

    /// <summary>
    /// Invoca un método de portal que devuelve su resultado mediante una
    /// señal <c>org.freedesktop.portal.Request.Response</c> (no directamente
    /// por método) y espera esa señal. Se suscribe ANTES de invocar para no
    /// perder la emisión.
    /// </summary>
    private async Task<(uint ResponseCode, Dictionary<string, VariantValue> Results)> CallWithResponseAsync(
        string handleToken,
        CancellationToken ct,
        BuildCall buildCall)
    {
        // The request path is built from the connection's unique name, e.g. ":1.57" becomes
        // "1_57", giving ".../request/1_57/lorsania_<guid>".
        var uniqueName = _connection!.UniqueName!.TrimStart(':').Replace('.', '_');
        var requestPath = "/org/freedesktop/portal/desktop/request/" + uniqueName + "/" + handleToken;

        // Continuations run asynchronously so the awaiting code does not run inline inside the
        // D-Bus signal handler.
        var tcs = new TaskCompletionSource<(uint, Dictionary<string, VariantValue>)>(
            TaskCreationOptions.RunContinuationsAsynchronously);

        var matchRule = new MatchRule
        {
            Type = MessageType.Signal,
            Interface = RequestInterface,
            Member = "Response",
            Path = requestPath
        };

        // The match is added before the call, so a fast Response is not missed. It is removed when
        // the block exits after the result, a failure or cancellation.
        using (await _connection.AddMatchAsync<(uint, Dictionary<string, VariantValue>)>(
            matchRule,
            static (message, _) =>
            {
                // The Response body is a uint code followed by an a{sv} results dictionary.
                var reader = message.GetBodyReader();
                var code = reader.ReadUInt32();
                var results = reader.ReadDictionaryOfStringToVariantValue();
                return (code, results);
            },
            static (ex, value, _, state) =>
            {
                // TrySet is used because a signal and a cancellation can race; only the first
                // outcome counts.
                var source = (TaskCompletionSource<(uint, Dictionary<string, VariantValue>)>)state!;
                if (ex is not null)
                {
                    source.TrySetException(ex);
                }
                else
                {
                    source.TrySetResult(value);
                }
            },
            ObserverFlags.None,
            null,
            tcs,
            false))
        {
            var writer = _connection.GetMessageWriter();
            buildCall(ref writer);
            // The method's direct reply is not used; the outcome comes only through the matched
            // signal.
            await _connection.CallMethodAsync(writer.CreateMessage());

            // Cancelling stops only this wait and then removes the match; no message is sent to
            // the portal about the pending request.
            await using var registration = ct.Register(static s => ((TaskCompletionSource<(uint, Dictionary<string, VariantValue>)>)s!).TrySetCanceled(), tcs);
            return await tcs.Task;
        }
    }

    /// <summary>
    /// Compone la llamada a método en el writer.
    /// </summary>
    private delegate void BuildCall(ref MessageWriter writer);

    /// <summary>
    /// 0 means success, 1 gives the "cancelled" message, and any other code, such as 2, gives the
    /// "refused" message with the code included.
    /// </summary>
    private static void ThrowIfNotSuccess(uint responseCode, string step) => _ = responseCode switch
    {
        0 => 0,
        1 => throw new InvalidOperationException(Loc.T("Rec_PortalCancelled", step)),
        _ => throw new InvalidOperationException(Loc.T("Rec_PortalRefused", step, responseCode))
    };
}
