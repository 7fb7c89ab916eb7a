/*
 * Holds the interface texts as two static dictionaries, Es and En, which map the same string keys
 * to Spanish and English strings. Both are built once, when the class is first used, and nothing
 * here chooses between them or formats them. Many values carry composite-format placeholders such
 * as {0} and {1} for callers to fill in. Only the field references are readonly: the dictionaries
 * themselves can still be changed, so any code holding them can add or replace entries at run
 * time. Lookups use the default string comparer, which is ordinal and case-sensitive, so "St_idle"
 * would not find "St_Idle".
 */
using System.Collections.Generic;

namespace Lorsania.Client.Localization;

/// <summary>
/// Textos de la interfaz. Para añadir un idioma nuevo basta con crear un diccionario
/// con el mismo conjunto de claves.
/// </summary>
internal static class Strings
{
    /// <summary>
    /// Spanish table, built with the indexer form of the collection initializer. Each entry calls
    /// the setter, so a key written twice does not throw as Add would, but silently keeps the later
    /// text. The placeholder indices used here set the argument order that the English entries must
    /// match. For example, St_Hashing puts {0} inside brackets before the name of what is hashed,
    /// given as {1}. Symbols such as ✓, ⚠, 💾 and the fullwidth ＋ are literal characters inside the
    /// text, so they appear exactly as written wherever the string is shown.
    /// </summary>
    public static readonly Dictionary<string, string> Es = new()
    {
        // ---- Idioma / tema -----------------------------------------------------
        ["Lang_Tip"] = "Idioma de la aplicación",
        ["Lang_Auto"] = "Automático",
        ["Theme_Label"] = "Tema: {0}",
        ["Theme_Auto"] = "Automático",
        ["Theme_Light"] = "Claro",
        ["Theme_Dark"] = "Oscuro",
        ["Theme_Tip"] = "Cambiar el tema de color: Automático (sigue al sistema), Claro u Oscuro",

        // ---- Login -------------------------------------------------------------
        ["Login_Title"] = "Lorsania — Iniciar sesión",
        ["Login_Subtitle"] = "Inicia sesión para adquirir evidencias",
        ["Login_Email"] = "Email",
        ["Login_EmailHint"] = "tu@organizacion.com",
        ["Login_Password"] = "Contraseña",
        ["Login_SignIn"] = "Iniciar sesión",
        ["Login_RequestAccess"] = "Solicitar acceso",
        ["Login_BadCredentials"] = "Email o contraseña incorrectos.",
        ["Login_TwoFactor"] = "Esta cuenta tiene activada la verificación en dos pasos, que esta aplicación todavía no admite. Inicia sesión desde el Panel.",
        ["Login_InvalidResponse"] = "Respuesta de login inválida.",

        // ---- Main: cabecera / comandos -----------------------------------------
        ["Main_Title"] = "Lorsania — Adquisición de Evidencias",
        ["Main_Subtitle"] = "Sistema de Adquisición y Cadena de Custodia",
        ["Main_SignOut"] = "Cerrar sesión",
        ["Main_SyncPending"] = "⇪ Sincronizar pendientes ({0})",
        ["Main_StartSession"] = "▶  Iniciar Sesión",
        ["Main_AddArtifact"] = "＋  Añadir Artefacto",

        // ---- Barra de caso (formularios inline) --------------------------------
        ["Main_Case"] = "Caso",
        ["Main_SelectCase"] = "Selecciona un caso...",
        ["Main_NewCase"] = "＋ Nuevo caso",
        ["Main_CaseNameHint"] = "Nombre del caso",
        ["Main_CaseDescHint"] = "Descripción (opcional)",
        ["Main_CreateCase"] = "Crear caso",
        ["Main_Cancel"] = "Cancelar",
        ["Main_CaseNameRequired"] = "El nombre del caso es obligatorio.",

        // ---- Panel de sesión: encabezado y placas ------------------------------
        ["Main_Session"] = "Sesión:",
        ["Main_VideoHash"] = "SHA-256 vídeo:",
        ["Main_OfflineBadge"] = "SIN CONEXIÓN",
        ["Main_RecordingBadge"] = "GRABANDO",
        ["Main_ClosedBadge"] = "✓ SESIÓN CERRADA",
        ["Main_OpenReport"] = "📄 Abrir informe",

        // ---- Tarjeta de artefacto (codebehind) ---------------------------------
        ["Main_ArtifactsTitle"] = "Artefactos de la sesión",
        ["Main_Finish"] = "Finalizar Sesión",
        ["Main_NoArtifacts"] = "Ningún artefacto añadido aún. Inicia la sesión y usa '＋ Añadir Artefacto'.",
        ["Main_Sha256"] = "SHA-256:",
        ["Main_Rfc3161"] = "RFC 3161:",

        // ---- Barra de estado (mensajes emitidos por MainWindowViewModel) -------
        ["St_Idle"] = "Selecciona o crea un caso para comenzar la extracción de evidencias.",
        ["St_OfflineCases"] = "Sin conexión: mostrando la última lista de casos conocida (puede estar desactualizada).",
        ["St_OfflineNoCases"] = "Sin conexión y todavía no hay ningún caso guardado localmente.",
        ["St_CasesLoadFailed"] = "No se pudieron cargar los casos: {0}",
        ["St_CaseCreatedOffline"] = "Caso creado localmente (sin conexión) — se sincronizará cuando recuperes conexión.",
        ["St_CreatingSession"] = "Creando la sesión...",
        ["St_NoWorkspace"] = "Sesión no iniciada: hace falta elegir una carpeta de trabajo para continuar sin conexión.",
        ["St_SessionActiveOffline"] = "🔵 Sesión activa SIN CONEXIÓN. Los artefactos se guardan localmente hasta sincronizar.",
        ["St_SessionActive"] = "🔴 Sesión activa. Extrae artefactos y usa 'Añadir artefacto' para cada uno.",
        ["St_SessionStartFailed"] = "Error al iniciar sesión: {0}",
        ["St_PickFolderTitle"] = "Sin conexión — elige una carpeta para guardar la sesión hasta sincronizar",
        ["St_ConnectionLost"] = "Conexión perdida — continuando SIN CONEXIÓN. Lo que sigue se guarda localmente hasta sincronizar.",

        // ---- Artefactos --------------------------------------------------------
        ["St_PickArtifactTitle"] = "Seleccionar artefacto forense",
        ["St_Hashing"] = "[{0}] Calculando SHA-256 de {1}...",
        ["St_Timestamping"] = "[{0}] Obteniendo sello RFC 3161 para {1}...",
        ["St_Uploading"] = "[{0}] Subiendo {1}...",
        ["Art_SavedLocally"] = "💾 Guardado localmente",
        ["Art_Uploaded"] = "✓ Subido",
        ["St_ArtifactRegistered"] = "✓ Artefacto {0} registrado. Puedes continuar extrayendo.",
        ["Art_Error"] = "⚠ Error: {0}",
        ["St_ArtifactError"] = "Error procesando {0}: {1}",

        // ---- Motor de grabación de pantalla (ScreenRecorderService) ------------
        ["Rec_StartFailed"] = "No se pudo iniciar la grabación de pantalla (código {0}).",
        ["Rec_Died"] = "La grabación de pantalla se detuvo inesperadamente.",
        ["Rec_PipeWireMissing"] = "No se encontró la biblioteca PipeWire (libpipewire-0.3.so.0) en este equipo, necesaria para grabar la pantalla en Wayland. Puedes grabar desde una sesión de Xorg si está disponible.",
        ["Rec_PipeWireConnect"] = "No se pudo conectar con PipeWire para grabar la pantalla ({0}).",
        ["Rec_PipeWireNoFormat"] = "PipeWire no entregó vídeo en {0} s. {1}",
        ["Rec_PipeWireLost"] = "Se perdió la conexión con la pantalla compartida. {0}",
        ["Rec_PipeWireFormatChanged"] = "La resolución de la pantalla cambió durante la grabación ({0} → {1}).",
        ["Rec_PipeWireWrite"] = "No se pudo enviar el vídeo a FFmpeg: {0}",
        ["Rec_PortalCancelled"] = "El usuario canceló el selector de pantalla compartida ({0}).",
        ["Rec_PortalRefused"] = "El portal de escritorio rechazó la solicitud de captura ({0}, código {1}).",

        // ---- Cierre de sesión: grabación y vídeo -------------------------------
        ["St_RecordingLost"] = "⚠ {0} Esta sesión NO tendrá vídeo completo. Ya no se pueden añadir artefactos: pulsa «Finalizar Sesión» para cerrarla SIN vídeo (constará en el informe).",
        ["St_ClosedNoVideo"] = "Sesión cerrada SIN VÍDEO ({0} artefacto(s)): la grabación de pantalla no estaba disponible. Consta en el informe.",
        ["St_StopRecording"] = "Finalizando grabación de pantalla...",
        ["St_HashVideo"] = "Calculando hash del vídeo...",
        ["St_TimestampVideo"] = "Obteniendo sello RFC 3161 del vídeo...",
        ["St_UploadVideo"] = "Subiendo vídeo como artefacto...",
        ["Art_SavedLocallyVideo"] = "💾 Guardado localmente (vídeo de sesión)",
        ["Art_UploadedVideo"] = "✓ Subido (vídeo de sesión)",
        ["St_ClosedOffline"] = "✓ Sesión cerrada SIN CONEXIÓN. {0} artefacto(s) guardados en '{1}'. Sincroniza cuando recuperes conexión.",
        ["St_Closing"] = "Cerrando sesión...",
        ["St_Closed"] = "✓ Sesión cerrada. {0} artefacto(s) registrado(s), incluido el vídeo de cadena de custodia.",
        ["St_CloseFailed"] = "Error al cerrar sesión: {0}",
        ["St_ReportFailed"] = "Sesión cerrada, pero no se pudo generar el informe imprimible: {0}",

        // ---- Sincronización de pendientes --------------------------------------
        ["St_AutoSynced"] = "✓ Sesiones pendientes sincronizadas automáticamente al arrancar.",
        ["St_Syncing"] = "Sincronizando '{0}'...",
        ["St_SyncFailed"] = "No se pudo sincronizar '{0}': {1}",
        ["St_Synced"] = "✓ {0} sesión(es) sincronizada(s) correctamente.",
        ["Sync_NoWorkspace"] = "No se encuentra la carpeta de trabajo: {0}",
        ["Sync_Case"] = "Sincronizando caso '{0}'...",
        ["Sync_Session"] = "Sincronizando sesión...",
        ["Sync_Artifact"] = "Sincronizando artefacto {0}: {1}...",
        ["Sync_Closing"] = "Cerrando sesión...",

        // ---- ScreenRecorderService ---------------------------------------------
        ["Rec_FfmpegMissing"] = "Binario FFmpeg no encontrado en '{0}'. Coloca el binario correspondiente a tu SO en la carpeta /bin del pendrive.",

        // ---- ApiService --------------------------------------------------------
        ["Api_InvalidCreateCase"] = "Respuesta de API inválida al crear el caso.",

        // ---- PrintableReportService: informe imprimible del evaluador ----------
        ["Rep_Lang"] = "es",
        ["Rep_Title"] = "Informe de extracción — Lorsania",
        ["Rep_Heading"] = "Informe de extracción — {0}",
        ["Rep_Subtitle"] = "Lorsania — Sistema de Adquisición y Cadena de Custodia",
        ["Rep_Case"] = "Caso",
        ["Rep_CaseDescription"] = "Descripción del caso",
        ["Rep_Session"] = "Sesión",
        ["Rep_Examiner"] = "Examinador",
        ["Rep_Started"] = "Iniciada",
        ["Rep_Closed"] = "Cerrada",
        ["Rep_Mode"] = "Modo",
        ["Rep_ModeOffline"] = "SIN CONEXIÓN — capturado localmente, pendiente de sincronizar con el servidor",
        ["Rep_ModeOnline"] = "Con conexión — sincronizado con el servidor en el momento de la extracción",
        ["Rep_Artifacts"] = "Artefactos",
        ["Rep_NoArtifacts"] = "No se registró ningún artefacto en esta sesión.",
        ["Rep_ColName"] = "Nombre",
        ["Rep_ColStamp"] = "Sello RFC 3161",
        ["Rep_Deferred"] = "SELLO DIFERIDO — sin TSA en el momento de la captura",
        ["Rep_Recorder"] = "Herramienta de grabación",
        ["Rep_RecorderCapture"] = "captura: {0}",
        ["Rep_RecorderHash"] = "SHA-256 de la herramienta",
        ["Rep_NoVideo"] = "ATENCIÓN: esta sesión NO incluye vídeo de la grabación de pantalla (la grabación no estuvo disponible o se interrumpió). Los artefactos listados conservan su hash y su sello, pero no hay grabación que acredite el proceso de adquisición.",
        ["Rep_Footer"] = "Informe generado localmente por Lorsania.Client el {0}. Documento de cortesía para el examinador — la evidencia y su cadena de custodia residen en los propios artefactos, sus hashes y sellos de tiempo, no en este informe.",
    };

    /// <summary>
    /// English table. It must carry the same key set as Es, and each text must keep the same
    /// placeholder indices with the same meaning in the same order. For example, St_ClosedOffline
    /// is "{0} artifact(s) saved in '{1}'" in both languages, with the count as {0} and the folder
    /// as {1}. Reordering words is allowed, but each index must keep its meaning. For example,
    /// Rep_Heading puts {0} after the dash here just as the Spanish text does, and either one could
    /// move it without changing the caller. Group comments appear only in Es, but the grouping and
    /// key names are the same, so a key added to one table should be added to both in the matching
    /// group. Rep_Lang stays "en", a language code rather than a word for the reader. The quoted
    /// button names inside St_RecordingLost and Main_NoArtifacts follow the English labels "Finish
    /// Session" and "＋ Add Artifact" and have to be changed together with them.
    /// </summary>
    public static readonly Dictionary<string, string> En = new()
    {
        ["Lang_Tip"] = "Application language",
        ["Lang_Auto"] = "Automatic",
        ["Theme_Label"] = "Theme: {0}",
        ["Theme_Auto"] = "Automatic",
        ["Theme_Light"] = "Light",
        ["Theme_Dark"] = "Dark",
        ["Theme_Tip"] = "Change the colour theme: Automatic (follows the system), Light or Dark",

        ["Login_Title"] = "Lorsania — Sign in",
        ["Login_Subtitle"] = "Sign in to acquire evidence",
        ["Login_Email"] = "Email",
        ["Login_EmailHint"] = "you@organization.com",
        ["Login_Password"] = "Password",
        ["Login_SignIn"] = "Sign in",
        ["Login_RequestAccess"] = "Request access",
        ["Login_BadCredentials"] = "Incorrect email or password.",
        ["Login_TwoFactor"] = "This account has two-step verification enabled, which this application does not support yet. Sign in from the Panel.",
        ["Login_InvalidResponse"] = "Invalid login response.",

        ["Main_Title"] = "Lorsania — Evidence Acquisition",
        ["Main_Subtitle"] = "Acquisition and Chain of Custody System",
        ["Main_SignOut"] = "Sign out",
        ["Main_SyncPending"] = "⇪ Sync pending ({0})",
        ["Main_StartSession"] = "▶  Start Session",
        ["Main_AddArtifact"] = "＋  Add Artifact",

        ["Main_Case"] = "Case",
        ["Main_SelectCase"] = "Select a case...",
        ["Main_NewCase"] = "＋ New case",
        ["Main_CaseNameHint"] = "Case name",
        ["Main_CaseDescHint"] = "Description (optional)",
        ["Main_CreateCase"] = "Create case",
        ["Main_Cancel"] = "Cancel",
        ["Main_CaseNameRequired"] = "The case name is required.",

        ["Main_Session"] = "Session:",
        ["Main_VideoHash"] = "Video SHA-256:",
        ["Main_OfflineBadge"] = "OFFLINE",
        ["Main_RecordingBadge"] = "RECORDING",
        ["Main_ClosedBadge"] = "✓ SESSION CLOSED",
        ["Main_OpenReport"] = "📄 Open report",

        ["Main_ArtifactsTitle"] = "Session artifacts",
        ["Main_Finish"] = "Finish Session",
        ["Main_NoArtifacts"] = "No artifacts added yet. Start the session and use '＋ Add Artifact'.",
        ["Main_Sha256"] = "SHA-256:",
        ["Main_Rfc3161"] = "RFC 3161:",

        ["St_Idle"] = "Select or create a case to start the evidence extraction.",
        ["St_OfflineCases"] = "Offline: showing the last known case list (it may be out of date).",
        ["St_OfflineNoCases"] = "Offline and there is no case saved locally yet.",
        ["St_CasesLoadFailed"] = "Could not load the cases: {0}",
        ["St_CaseCreatedOffline"] = "Case created locally (offline) — it will sync when the connection is back.",
        ["St_CreatingSession"] = "Creating the session...",
        ["St_NoWorkspace"] = "Session not started: a working folder is needed to continue offline.",
        ["St_SessionActiveOffline"] = "🔵 Session active OFFLINE. Artifacts are stored locally until they sync.",
        ["St_SessionActive"] = "🔴 Session active. Extract artifacts and use 'Add artifact' for each one.",
        ["St_SessionStartFailed"] = "Error starting the session: {0}",
        ["St_PickFolderTitle"] = "Offline — choose a folder to keep the session until it syncs",
        ["St_ConnectionLost"] = "Connection lost — continuing OFFLINE. What follows is stored locally until it syncs.",

        ["St_PickArtifactTitle"] = "Select forensic artifact",
        ["St_Hashing"] = "[{0}] Computing SHA-256 of {1}...",
        ["St_Timestamping"] = "[{0}] Getting the RFC 3161 timestamp for {1}...",
        ["St_Uploading"] = "[{0}] Uploading {1}...",
        ["Art_SavedLocally"] = "💾 Saved locally",
        ["Art_Uploaded"] = "✓ Uploaded",
        ["St_ArtifactRegistered"] = "✓ Artifact {0} registered. You can keep extracting.",
        ["Art_Error"] = "⚠ Error: {0}",
        ["St_ArtifactError"] = "Error processing {0}: {1}",

        ["Rec_StartFailed"] = "The screen recording could not start (code {0}).",
        ["Rec_Died"] = "The screen recording stopped unexpectedly.",
        ["Rec_PipeWireMissing"] = "The PipeWire library (libpipewire-0.3.so.0) was not found on this computer; it is required to record the screen on Wayland. You can record from an Xorg session if one is available.",
        ["Rec_PipeWireConnect"] = "Could not connect to PipeWire to record the screen ({0}).",
        ["Rec_PipeWireNoFormat"] = "PipeWire delivered no video within {0} s. {1}",
        ["Rec_PipeWireLost"] = "The connection to the shared screen was lost. {0}",
        ["Rec_PipeWireFormatChanged"] = "The screen resolution changed during the recording ({0} → {1}).",
        ["Rec_PipeWireWrite"] = "Could not send the video to FFmpeg: {0}",
        ["Rec_PortalCancelled"] = "The user cancelled the screen-sharing chooser ({0}).",
        ["Rec_PortalRefused"] = "The desktop portal refused the capture request ({0}, code {1}).",

        ["St_RecordingLost"] = "⚠ {0} This session will NOT have a complete video. Artifacts can no longer be added: press “Finish Session” to close it WITHOUT video (it will be noted in the report).",
        ["St_ClosedNoVideo"] = "Session closed WITHOUT VIDEO ({0} artifact(s)): the screen recording was not available. This is noted in the report.",
        ["St_StopRecording"] = "Finishing the screen recording...",
        ["St_HashVideo"] = "Computing the video hash...",
        ["St_TimestampVideo"] = "Getting the video RFC 3161 timestamp...",
        ["St_UploadVideo"] = "Uploading the video as an artifact...",
        ["Art_SavedLocallyVideo"] = "💾 Saved locally (session video)",
        ["Art_UploadedVideo"] = "✓ Uploaded (session video)",
        ["St_ClosedOffline"] = "✓ Session closed OFFLINE. {0} artifact(s) saved in '{1}'. Sync when the connection is back.",
        ["St_Closing"] = "Closing the session...",
        ["St_Closed"] = "✓ Session closed. {0} artifact(s) registered, including the chain-of-custody video.",
        ["St_CloseFailed"] = "Error closing the session: {0}",
        ["St_ReportFailed"] = "Session closed, but the printable report could not be generated: {0}",

        ["St_AutoSynced"] = "✓ Pending sessions synced automatically at startup.",
        ["St_Syncing"] = "Syncing '{0}'...",
        ["St_SyncFailed"] = "Could not sync '{0}': {1}",
        ["St_Synced"] = "✓ {0} session(s) synced successfully.",
        ["Sync_NoWorkspace"] = "Working folder not found: {0}",
        ["Sync_Case"] = "Syncing case '{0}'...",
        ["Sync_Session"] = "Syncing session...",
        ["Sync_Artifact"] = "Syncing artifact {0}: {1}...",
        ["Sync_Closing"] = "Closing the session...",

        ["Rec_FfmpegMissing"] = "FFmpeg binary not found at '{0}'. Put the binary for your OS in the /bin folder of the drive.",

        ["Api_InvalidCreateCase"] = "Invalid API response when creating the case.",

        // PrintableReportService — the printable evidence report for the examiner
        ["Rep_Lang"] = "en",
        ["Rep_Title"] = "Extraction report — Lorsania",
        ["Rep_Heading"] = "Extraction report — {0}",
        ["Rep_Subtitle"] = "Lorsania — Acquisition and Chain of Custody System",
        ["Rep_Case"] = "Case",
        ["Rep_CaseDescription"] = "Case description",
        ["Rep_Session"] = "Session",
        ["Rep_Examiner"] = "Examiner",
        ["Rep_Started"] = "Started",
        ["Rep_Closed"] = "Closed",
        ["Rep_Mode"] = "Mode",
        ["Rep_ModeOffline"] = "OFFLINE — captured locally, pending sync with the server",
        ["Rep_ModeOnline"] = "Online — synced with the server at the time of the extraction",
        ["Rep_Artifacts"] = "Artifacts",
        ["Rep_NoArtifacts"] = "No artifact was registered in this session.",
        ["Rep_ColName"] = "Name",
        ["Rep_ColStamp"] = "RFC 3161 timestamp",
        ["Rep_Deferred"] = "DEFERRED TIMESTAMP — no TSA at the time of capture",
        ["Rep_Recorder"] = "Recording tool",
        ["Rep_RecorderCapture"] = "capture: {0}",
        ["Rep_RecorderHash"] = "Tool SHA-256",
        ["Rep_NoVideo"] = "WARNING: this session does NOT include a video of the screen recording (the recording was unavailable or was interrupted). The listed artifacts keep their hash and timestamp, but there is no recording evidencing the acquisition process.",
        ["Rep_Footer"] = "Report generated locally by Lorsania.Client on {0}. Courtesy document for the examiner — the evidence and its chain of custody live in the artifacts themselves, their hashes and timestamps, not in this report.",
    };
}
