using System;
using System.Collections.Generic;
using EllaVan.ChangeReporterProviderInterfaces;



namespace EllaVan.ProviderCommonHelper
{
    /// <summary>
    /// Provides helper interface implementation for IChangeReporterProviderProperties interface
    /// </summary>
    public abstract class ProviderPropertiesImpl : IChangeReporterProviderProperties
    {
        /// <summary>
        /// <see cref="IChangeReporterProviderProperties.TryGetPropertyValue{T}"/>
        /// </summary>
        public bool TryGetPropertyValue<T>(SupportedPropertiesType property, out T value)
        {
            // False means no handler is registered for this property under the requested T. It
            // does not mean the property's value is empty.
            return GetSupportedPropertyValue(property, out value);
        }
        /// <summary>
        /// <see cref="IChangeReporterProviderProperties.TryExecuteCommand{T}"/>
        /// </summary>
        public bool TryExecuteCommand<T>(SupportedCommandsType type, T parameter) where T : ICommandInputParameter
        {
            // False means no handler is registered for this command under T. True says nothing
            // about what the command did.
            return ExecuteSupportedCommand(type, parameter);
        }
        /// <summary>
        /// Returns a dictionary of supported properties names and delegates to corresponds methods to retrive the properties values
        /// </summary>
        /// <typeparam name="T">Type of the property value to get</typeparam>
        /// <param name="dict">A dictionary that need to be filled with properties names and delegates to corresponds methods to retrive the properties values</param>
        protected virtual void GetSupportedProperties<T>(Dictionary<SupportedPropertiesType, GetPropValueFunc<T>> dict)
        {
        }
        /// <summary>
        /// Returns a dictionary of supported commands and delegates to corresponds methods to execute the commands
        /// </summary>
        /// <typeparam name="T">Type of the input parameters that the command needs</typeparam>
        /// <param name="dict">A dictionary that need to be filled with commands names and delegates to corresponds methods to execute the commands</param>
        protected virtual void GetSupportedCommands<T>(Dictionary<SupportedCommandsType, ExecuteCommandFunc<T>> dict) where T : ICommandInputParameter
        {
        }
        /// <summary>
        /// An helper function to convert a type of the property to the type expected by a user
        /// </summary>
        /// <typeparam name="T">Type that expected by user</typeparam>
        /// <typeparam name="U">Type of the property</typeparam>
        /// <param name="propValue">A property functions or constant to convert</param>
        /// <returns>Converted type expected by user</returns>
        /// <remarks>
        ///     <para> Supported are conversions between base and derived classes. Otherwise - exception </para>
        /// </remarks>
        protected T GetPropValue<T, U>(U propValue)
        {
            return ReturnValue<T, U>(propValue);
        }

        /// <summary>
        /// value is set to default(T) before the early returns, so callers get a defined out value
        /// even when false comes back.
        /// </summary>
        private bool GetSupportedPropertyValue<T>(SupportedPropertiesType e, out T value)
        {
            value = default(T);
            // The dictionary is rebuilt from the virtual override on every lookup. It is keyed per
            // T, so the caller's T must match the delegate type the override registers.
            Dictionary<SupportedPropertiesType, GetPropValueFunc<T>> dict = GetSupportedPropertiesDictionary<T>();
            if(dict.Count == 0)
                return false;
            GetPropValueFunc<T> func = null;
            if(!dict.TryGetValue(e, out func))
                return false;
            // Exceptions from the delegate propagate and are not turned into false. This includes
            // the ArgumentException that GetPropValue throws on a type mismatch.
            value = func();
            return true;
        }
        private bool ExecuteSupportedCommand<T>(SupportedCommandsType e, T parameters) where T: ICommandInputParameter
        {
            Dictionary<SupportedCommandsType, ExecuteCommandFunc<T>> dict = GetSupportedCommandsDictionary<T>();
            if (dict.Count == 0)
                return false;
            ExecuteCommandFunc<T> func = null;
            if (!dict.TryGetValue(e, out func))
                return false;
            // True is returned once a handler has run, whatever it did. Exceptions from the
            // handler reach the caller.
            func(parameters);
            return true;
        }
        private Dictionary<SupportedPropertiesType, GetPropValueFunc<T>> GetSupportedPropertiesDictionary<T>()
        {
            Dictionary<SupportedPropertiesType, GetPropValueFunc<T>> dict = new Dictionary<SupportedPropertiesType, GetPropValueFunc<T>>();
            GetSupportedProperties(dict);
            return dict;
        }
        private T ReturnValue<T, U>(U value)
        {
           ThrowIfCannotCastFromUToT<T, U>();
           return (T)(object)value;
        }
        private void ThrowIfCannotCastFromUToT<T, U>()
        {
            // Only an identical type, or a U derived from T, passes. An interface that U
            // implements does not count, because IsSubclassOf ignores interfaces. Example:
            // T=object with U=string passes, but T=long with U=int throws even though int widens
            // to long.
            if (typeof(T) != typeof(U) && !typeof(U).IsSubclassOf(typeof(T)))
                throw new ArgumentException();
        }
        private Dictionary<SupportedCommandsType, ExecuteCommandFunc<T>> GetSupportedCommandsDictionary<T>() where T : ICommandInputParameter
        {
            Dictionary<SupportedCommandsType, ExecuteCommandFunc<T>> dict = new Dictionary<SupportedCommandsType, ExecuteCommandFunc<T>>();
            GetSupportedCommands(dict);
            return dict;
        }


        /// <summary>
        /// Delegate to call get property value 
        /// </summary>
        /// <typeparam name="T">Type of the property</typeparam>
        /// <returns>A value of the property</returns>
        protected delegate T GetPropValueFunc<T>();
        /// <summary>
        /// Delegate to call an execute command method 
        /// </summary>
        /// <typeparam name="T">Type input parameter of the command</typeparam>
        /// <param name="parameters">An input parameter of the command to execute</param>
        protected delegate void ExecuteCommandFunc<T>(T parameters) where T: ICommandInputParameter;
    }
}
