/*
 * Exception types for template loading: TemplateLoadException records the template name,
 * TemplateNotFoundException derives from it and adds the file path, and
 * TemplateParameterLoadException, derived straight from Exception, records a parameter name. Each
 * extra value is a settable property filled in by the constructors.
 */
using System;
using System.Runtime.Serialization;

namespace Ixravo.Templates.Exceptions
{
  [Serializable]
  public class TemplateLoadException : Exception
  {
    public string TemplateName { get; set; }
    public TemplateLoadException()
    {
    }

    /// <summary>
    /// No message is passed, so Message is the default text supplied by Exception.
    /// </summary>
    public TemplateLoadException(string templateName)
    {
      TemplateName = templateName;
    }

    public TemplateLoadException(string templateName, string message) : base(message)
    {
      TemplateName = templateName;
    }

    public TemplateLoadException(string templateName, string message, Exception inner) : base(message, inner)
    {
      TemplateName = templateName;
    }

    protected TemplateLoadException(string templateName, SerializationInfo info,
      StreamingContext context) : base(info, context)
    {
      TemplateName = templateName;
    }
  }
  [Serializable]
  public class TemplateNotFoundException : TemplateLoadException
  {
    public string TemplateFile { get; set; }
    /// <summary>
    /// Builds the message from the path, e.g. "Unable to find Template located at t.xml.", and is
    /// the only overload that sets TemplateFile; the others leave it null.
    /// </summary>
    public TemplateNotFoundException(string templateName,string templateFile):
      this(templateName, templateFile,$"Unable to find Template located at {templateFile}.")
    {
      TemplateFile = templateFile;
    }

    public TemplateNotFoundException(string templateName, string templateFile, string message) : base(templateName,message)
    {
      
    }

    /// <summary>
    /// Passes an empty string as the message, so Message is empty rather than the default text.
    /// </summary>
    public TemplateNotFoundException(string templateName, string templateFile, Exception inner) : this(templateName,templateFile,"",inner)
    {
    }

    public TemplateNotFoundException(string templateName, string templateFile, string message, Exception inner) : base(templateName,message, inner)
    {
    }

    protected TemplateNotFoundException(string templateName, string templateFile, SerializationInfo info, StreamingContext context) : base(templateName,info, context)
    {
    }
  }
  /// <summary>
  /// Outside the TemplateLoadException hierarchy, so a catch for TemplateLoadException does not
  /// catch it.
  /// </summary>
  [Serializable]
  public class TemplateParameterLoadException:Exception
  {    
    public string TemplateParameterName { get; set; }
    public TemplateParameterLoadException( string templateParameterName)
    {      
      TemplateParameterName = templateParameterName;
    }

    public TemplateParameterLoadException( string templateParameterName, string message) : base(message)
    {      
      TemplateParameterName = templateParameterName;
    }

    public TemplateParameterLoadException( string templateParameterName, string message, Exception inner) : base(message, inner)
    {      
      TemplateParameterName = templateParameterName;
    }

    protected TemplateParameterLoadException(string templateName, string templateParameterName, SerializationInfo info,
      StreamingContext context) : base(info, context)
    {
      TemplateParameterName = templateParameterName;
    }
  }
}
