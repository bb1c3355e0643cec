/*
 * Runs a list of validators in list order and disposes those that implement IDisposable. The
 * constructor keeps the caller's list itself, so AddValidator also adds to that list. An exception
 * from one validator stops Validate before the later ones run.
 */
using Ellavan.Auditing.Workflow.Interfaces;
using System;
using System.Collections.Generic;

namespace Ellavan.Auditing.Workflow
{
    public class ValidationManager : IDisposable
    {
        private List<IValidator> _validators;
        public ValidationManager(List<IValidator> validatorsList)
        {
            _validators = validatorsList;
       }

        public void AddValidator(IValidator validator)
        {
            _validators.Add(validator);
        }

        public void Validate()
        {
            foreach(var validator in _validators)
            {
                validator.Validate();
            }
        }

        public void Dispose()
        {
            IValidator validatorToDispose = null;
            foreach (var validator in _validators)
            {
                if(validator is IDisposable)
                {
                    validatorToDispose = validator;
                    ((IDisposable)validatorToDispose).Dispose();
                }
            }
        }
    }
}
