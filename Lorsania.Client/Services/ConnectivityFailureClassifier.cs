/*
 * Treats any TaskCanceledException, or an HttpRequestException with no status code (no response
 * arrived), as a connectivity failure.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Lorsania.Client.Services;

public static class ConnectivityFailureClassifier {
    public static bool IsConnectivityFailure(Exception ex) =>
        ex is HttpRequestException { StatusCode: null }
            or TaskCanceledException;
}
