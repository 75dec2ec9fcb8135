// Stand-in for the user's taps on Acr.UserDialogs' dialogs (assembly Acr.UserDialogs): no part of
// the real library. The host (stubs/Phone) and the tests answer confirms and action sheets here,
// either in advance (Enqueue) or while one waits (Answer), and read every line the dialogs showed.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    public static class DialogAnswers
    {
        private static readonly object Gate = new object();
        private static readonly Queue<string> Answers = new Queue<string>();
        private static readonly List<Prompt> Waiting = new List<Prompt>();
        private static readonly List<string> Lines = new List<string>();

        /// <summary>Gives an answer in advance: the next confirm or action sheet takes it.</summary>
        public static void Enqueue(string answer)
        {
            lock (Gate)
                Answers.Enqueue(answer);
        }

        /// <summary>Answers the confirm or action sheet that waits now (the oldest, if several do);
        /// with none waiting, queues the answer as Enqueue does.</summary>
        public static void Answer(string answer)
        {
            Prompt prompt;
            lock (Gate)
            {
                if (Waiting.Count == 0)
                {
                    Answers.Enqueue(answer);
                    return;
                }
                prompt = Waiting[0];
                Waiting.RemoveAt(0);
            }
            prompt.Answer.TrySetResult(answer);
        }

        /// <summary>The line of the confirm or action sheet that waits for an answer now, or null.</summary>
        public static string Pending
        {
            get
            {
                lock (Gate)
                    return Waiting.Count == 0 ? null : Waiting[0].Text;
            }
        }

        /// <summary>Every line the dialogs showed, oldest first.</summary>
        public static IReadOnlyList<string> Log
        {
            get
            {
                lock (Gate)
                    return Lines.ToArray();
            }
        }

        /// <summary>Forgets the queued answers and the log. A dialog that waits keeps waiting.</summary>
        public static void Clear()
        {
            lock (Gate)
            {
                Answers.Clear();
                Lines.Clear();
            }
        }

        internal static void Show(string line)
        {
            lock (Gate)
                Lines.Add(line);
            Console.Out.WriteLine(line);
        }

        /// <summary>The next queued answer, or a wait for Answer. A cancelled token withdraws the
        /// dialog and answers null (dismissed).</summary>
        internal static Task<string> Ask(string text, CancellationToken? cancelToken)
        {
            var prompt = new Prompt(text);
            lock (Gate)
            {
                if (Answers.Count > 0)
                    return Task.FromResult(Answers.Dequeue());
                Waiting.Add(prompt);
            }
            if (cancelToken.HasValue && cancelToken.Value.CanBeCanceled)
            {
                cancelToken.Value.Register(() =>
                {
                    lock (Gate)
                        Waiting.Remove(prompt);
                    prompt.Answer.TrySetResult(null);
                });
            }
            return prompt.Answer.Task;
        }

        private sealed class Prompt
        {
            public Prompt(string text)
            {
                Text = text;
            }

            public string Text { get; }

            // Continuations run on their own context, not on the thread that answers.
            public TaskCompletionSource<string> Answer { get; } =
                new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
        }
    }
}
