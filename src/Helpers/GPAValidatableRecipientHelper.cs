/*
 * Implements INotifyDataErrorInfo by hand on top of ObservableRecipient, keeping errors in a
 * dictionary from property name to messages. Subclasses fill it through DataAnnotations validation
 * of one property or the whole object, or through AddError and ClearErrors. Each path raises
 * ErrorsChanged for the affected names and a change notification for HasErrors, so WPF bindings
 * refresh their error display.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ValleVia.Helpers
{

    public class GPAValidatableRecipientHelper : ObservableRecipient, INotifyDataErrorInfo
    {
        /// <summary>
        /// A key is only stored together with at least one message, so a present key always means
        /// errors and HasErrors can simply count keys.
        /// </summary>
        private readonly Dictionary<string, List<object>> _errors = new();

        public bool HasErrors => _errors.Count > 0;

        public event EventHandler<DataErrorsChangedEventArgs>? ErrorsChanged;

        public IEnumerable GetErrors(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName))
            {
                // A null or empty name returns every message flattened into one sequence, while an
                // unknown name returns an empty sequence rather than null.
                return _errors.SelectMany(x => x.Value);
            }

            return _errors.TryGetValue(propertyName, out var errs) ? errs : Enumerable.Empty<object>();
        }

        protected void ValidateProperty(object? value, string propertyName)
        {
            // Only the attributes on the named property are checked, and they are checked against
            // the value passed in, not the property's current value.
            var ctx = new ValidationContext(this) { MemberName = propertyName };
            var results = new List<System.ComponentModel.DataAnnotations.ValidationResult>();

            Validator.TryValidateProperty(value, ctx, results);

            if (results.Any())
            {
                _errors[propertyName] = results.Select(r => (object)(r.ErrorMessage ?? "Invalid")).ToList();
            }
            else
            {
                _errors.Remove(propertyName);
            }

            // This is raised even when the property's errors did not change.
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
            OnPropertyChanged(nameof(HasErrors));
        }

        protected void ValidateAllProperties()
        {
            var ctx = new ValidationContext(this);
            var results = new List<System.ComponentModel.DataAnnotations.ValidationResult>();

            Validator.TryValidateObject(this, ctx, results, validateAllProperties: true);

            // The keys are copied before clearing so that properties whose errors went away still
            // get ErrorsChanged. For example, with old keys Email and Name and a new result only
            // for Email, Email is raised in the first loop and Name in the second.
            var previousKeys = _errors.Keys.ToList();
            _errors.Clear();
            foreach (var r in results)
            {
                // A result with no member names is dropped, and a property with two messages
                // raises ErrorsChanged twice.
                foreach (var member in r.MemberNames)
                {
                    if (!_errors.ContainsKey(member))
                    {
                        _errors[member] = new List<object>();
                    }
                    _errors[member].Add(r.ErrorMessage ?? "Invalid");
                    ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(member));
                }
            }
            foreach (var key in previousKeys)
            {
                if (!_errors.ContainsKey(key))
                {
                    ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(key));
                }
            }
            OnPropertyChanged(nameof(HasErrors));
        }

        protected void AddError(string propertyName, string errorMessage)
        {
            if (!_errors.ContainsKey(propertyName)) _errors[propertyName] = new List<object>();
            // Appends without checking for duplicates, so the same message added twice appears
            // twice.
            _errors[propertyName].Add(errorMessage);
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
            OnPropertyChanged(nameof(HasErrors));
        }

        protected void ClearErrors(string propertyName)
        {
            // Events fire only when an entry was actually removed.
            if (_errors.Remove(propertyName))
            {
                ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
                OnPropertyChanged(nameof(HasErrors));
            }
        }

        protected override void OnActivated()
        {
            base.OnActivated();
        }

        protected override void OnDeactivated()
        {
            base.OnDeactivated();
        }
    }
}
