// Stands in for Acr.UserDialogs' configuration and result types (PromptConfig, PromptResult, ToastConfig...).
using System;
using System.Drawing;

namespace Acr.UserDialogs
{
    public enum InputType
    {
        Default,
        EmailAddress,
        Name,
        Number,
        DecimalNumber,
        Password,
        NumericPassword,
        Phone,
        Url
    }

    public enum MaskType
    {
        Black,
        Clear,
        Gradient,
        None
    }

    public enum ToastPosition
    {
        Bottom,
        Top
    }

    /// <summary>
    /// Holds only title, message and OK text; the library's AlertConfig also carries an OnAction
    /// callback, which this stub lacks.
    /// </summary>
    public class AlertConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; } = "OK";
    }

    public class ConfirmConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; } = "OK";
        public string CancelText { get; set; } = "Cancel";
    }

    public class PromptConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; } = "OK";
        public string CancelText { get; set; } = "Cancel";
        public bool IsCancellable { get; set; } = true;
        public string Placeholder { get; set; }
        public string Text { get; set; }
        public int? MaxLength { get; set; }
        public InputType InputType { get; set; } = InputType.Default;
        public Action<PromptResult> OnAction { get; set; }
    }

    public class PromptResult
    {
        public PromptResult(bool ok, string text)
        {
            Ok = ok;
            Text = text;
        }

        public bool Ok { get; }
        public string Text { get; }
        public string Value => Text;
    }

    /// <summary>
    /// Has no action button or icon, both of which the library's ToastConfig offers.
    /// </summary>
    public class ToastConfig
    {
        public ToastConfig(string message)
        {
            Message = message;
        }

        public string Message { get; set; }
        public TimeSpan Duration { get; set; } = TimeSpan.FromSeconds(2.5);
        public Color? MessageTextColor { get; set; }
        public Color? BackgroundColor { get; set; }
        public ToastPosition? Position { get; set; }

        public ToastConfig SetDuration(int millis) => SetDuration(TimeSpan.FromMilliseconds(millis));

        public ToastConfig SetDuration(TimeSpan duration)
        {
            Duration = duration;
            return this;
        }

        public ToastConfig SetMessageTextColor(Color color)
        {
            MessageTextColor = color;
            return this;
        }

        public ToastConfig SetBackgroundColor(Color color)
        {
            BackgroundColor = color;
            return this;
        }

        public ToastConfig SetPosition(ToastPosition position)
        {
            Position = position;
            return this;
        }
    }
}
