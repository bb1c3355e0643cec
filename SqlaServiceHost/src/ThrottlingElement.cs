using System;
using System.Configuration;

sealed class ThrottlingElement : ConfigurationElement
{
	// The configuration system creates the element through this constructor.
	public ThrottlingElement()
	{
	}

	public ThrottlingElement(int throttlingInterval)
	{
		ThrottlingInterval = throttlingInterval;
	}

	[ConfigurationProperty("throttlingInterval", IsRequired = false, DefaultValue = 0)]
	public int ThrottlingInterval
	{
		get { return (int)base["throttlingInterval"]; }
		set { base["throttlingInterval"] = value; }
	}

	public override string ToString()
	{
		return String.Format("ThrottlingInterval = {0}", ThrottlingInterval);
	}
}
