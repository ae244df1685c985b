using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;
using System.Threading.Tasks;

namespace MelroNex.Tests
{
    /// <summary>
    /// The phone's network failing for the next calls to one server function (the end of the
    /// request's path): each of them ends with the error given, as a dropped connection
    /// (HttpRequestException) or a timeout (TaskCanceledException) does, before it leaves the phone.
    /// </summary>
    public sealed class Rete : IDisposable, IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        readonly Queue<Func<Exception>> errori;
        readonly string funzione;
        readonly List<IDisposable> iscrizioni = new List<IDisposable>();

        public Rete(string funzione, params Func<Exception>[] errori)
        {
            this.funzione = funzione;
            this.errori = new Queue<Func<Exception>>(errori);
            iscrizioni.Add(DiagnosticListener.AllListeners.Subscribe(this));
        }

        public static Exception Caduta() => new HttpRequestException("Connessione interrotta");

        public static Exception Scaduta() => new TaskCanceledException("Tempo scaduto");

        public void OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener")
                lock (iscrizioni) iscrizioni.Add(listener.Subscribe(this, nome => nome == "System.Net.Http.Request"));
        }

        public void OnNext(KeyValuePair<string, object> evento)
        {
            var richiesta = evento.Value?.GetType().GetProperty("Request")?.GetValue(evento.Value) as HttpRequestMessage;
            if (richiesta == null || !richiesta.RequestUri.AbsolutePath.EndsWith("/" + funzione))
                return;
            Func<Exception> errore = null;
            lock (errori)
                if (errori.Count > 0) errore = errori.Dequeue();
            if (errore != null) throw errore();
        }

        public void OnCompleted() { }

        public void OnError(Exception error) { }

        public void Dispose()
        {
            lock (iscrizioni) iscrizioni.ForEach(i => i.Dispose());
        }
    }
}
