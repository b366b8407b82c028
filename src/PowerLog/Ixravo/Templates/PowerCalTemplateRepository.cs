/*
 * Finds a template file under BaseFolder and turns it into a Template through the injected
 * IParseTemplate. File paths are BaseFolder combined with the template name and
 * Parser.DefaultExtension, unless the request carries an override path. GetTemplate,
 * TemplateExists and CanParseTemplate each try a long PCM name's first five characters before the
 * full name, and each leaves request.TemplateName at the form it tried last. The protected virtual
 * helpers let a subclass change how the latest file is chosen or how parsing is done.
 */
using PowerCal.Interfaces.Enums;
using Ixravo.Templates;
using Ixravo.Templates.Exceptions;
using System;
using System.IO;
using Templates;
using Templates.Interfaces;
using Templates.Parsers;
using Templates.Requests;

namespace Ixravo.Templates
{
  public class PowerCalTemplateRepository:ITemplateRepository
  {
    public PowerCalTemplateRepository(string baseFolder,IParseTemplate templateParser)
    {
      BaseFolder = baseFolder;
      Parser = templateParser;
    }
    
    public IParseTemplate Parser { get; set; }
    public string BaseFolder { get; set; }
    
    /// <summary>
    /// A missing file surfaces as FileNotFoundException from the FileStream in ParseTemplateHelper;
    /// that triggers the full-name retry for a long PCM name, and otherwise a plain Exception
    /// naming the template and path. An override path skips both, so its FileNotFoundException
    /// reaches the caller; other exceptions pass through.
    /// </summary>
    public virtual Template GetTemplate(TemplateRequest request)
    {     
      string sPrimaryPart = null;
      Template temp = null;
      if (request.Oem == CalibrationOem.PCM)
      {
        if (request.TemplateName?.Length > 5)
        {
          sPrimaryPart = request.TemplateName;
          request.TemplateName = request.TemplateName.Substring(0, 5);
        }
      }
      if (!string.IsNullOrWhiteSpace(request.OverrideTemplateFilepath))
      {
        return ParseTemplateHelper(request,request.OverrideTemplateFilepath);
      }
      var path = Path.Combine(BaseFolder, request.TemplateName + Parser.DefaultExtension);
      try
      {
        temp = GetLatestTemplate(request, path);
      }
      catch (FileNotFoundException)
      {
        if (!string.IsNullOrWhiteSpace(sPrimaryPart))
        {
          try
          {
            request.TemplateName = sPrimaryPart;
            path = Path.Combine(BaseFolder, request.TemplateName + Parser.DefaultExtension);
            temp = GetLatestTemplate(request, path);
          }
          catch (FileNotFoundException)
          {
            throw (new Exception("Template: " + request.TemplateName + " (" + path + ") cannot be found"));
          }
        }
        else
        {
          throw (new Exception("Template: " + request.TemplateName + " (" + path + ") cannot be found"));
        }

      }
      return temp;
    }

    protected virtual Template GetLatestTemplate(TemplateRequest request,string templatePath)
    {      
      return ParseTemplateHelper(request, templatePath);
    }

    /// <summary>
    /// The stream is closed when this returns, so the parser must read it fully inside Parse. The
    /// result gets the path it came from and, if the parser left Name null, the file name without
    /// extension, e.g. "ABCDE" for ABCDE.xml.
    /// </summary>
    protected virtual Template ParseTemplateHelper(TemplateRequest request,string templatePath)
    {
      Template retVal = null;
      using (FileStream stream = new FileStream(templatePath, FileMode.Open, FileAccess.Read))
      {
        TemplateFile templatefile = new TemplateFile { Template = stream, Oem = request.Oem,Name = request.TemplateName };         
        retVal = ParseTemplateHelper(templatefile);
        if (retVal != null)
        {
          retVal.Path = templatePath;
          if (retVal.Name == null && !String.IsNullOrWhiteSpace(retVal.Path))
          {
            retVal.Name = Path.GetFileNameWithoutExtension(retVal.Path);
          }
        }
      }
      return retVal;
    }

    protected virtual Template ParseTemplateHelper(TemplateFile templateFile)
    {
      return Parser.Parse(templateFile);
    }

    /// <summary>
    /// Checks existence only, not parseability. With an override path the same file is tested again
    /// after the name is restored, so the PCM fallback then changes only request.TemplateName.
    /// </summary>
    public bool TemplateExists(TemplateRequest request)
    {      
      string sPrimaryPart = null;
      if (request.Oem == CalibrationOem.PCM)
      {
        if (request.TemplateName?.Length > 5)
        {
          sPrimaryPart = request.TemplateName;
          request.TemplateName = request.TemplateName.Substring(0, 5);
        }
      }
      bool retVal = false;
      if (!string.IsNullOrWhiteSpace(request.OverrideTemplateFilepath))
      {
        retVal=File.Exists(request.OverrideTemplateFilepath);
      }
      else
      {
        retVal = File.Exists(Path.Combine(BaseFolder, request.TemplateName + Parser.DefaultExtension));
      }
      if (!retVal && !string.IsNullOrWhiteSpace(sPrimaryPart))
      {
        request.TemplateName = sPrimaryPart;
        if (!string.IsNullOrWhiteSpace(request.OverrideTemplateFilepath))
        {
          retVal = File.Exists(request.OverrideTemplateFilepath);
        }
        else
        {
          retVal = File.Exists(Path.Combine(BaseFolder, request.TemplateName + Parser.DefaultExtension));
        }
      }
      return retVal;     
    }

    /// <summary>
    /// Basically TemplateExists but also checks if the file extension matches the extension of the specific parser 
    /// </summary>
    /// <param name="request"></param>
    /// <returns></returns>
    public bool CanParseTemplate(TemplateRequest request)
    {
      if (!TemplateExists(request))
      {
        return false;
      }
      
       string path=string.Empty;
      string sPrimaryPart = null;
      if (request.Oem == CalibrationOem.PCM)
      {
        if (request.TemplateName?.Length > 5)
        {
          sPrimaryPart = request.TemplateName;
          request.TemplateName = request.TemplateName.Substring(0, 5);
        }
      }
      // Repeats the lookup of TemplateExists to pick a path; if TemplateExists restored a full PCM
      // name, it is cut to five characters again here and restored in the last branch when the
      // prefix file is absent. Built paths already end in Parser.DefaultExtension, so the
      // comparison below mainly tests an override path's extension, ignoring case.
      if (!string.IsNullOrWhiteSpace(request.OverrideTemplateFilepath))
      {
        path = request.OverrideTemplateFilepath;
      }
      else if (File.Exists(Path.Combine(BaseFolder, request.TemplateName + Parser.DefaultExtension)))
      {
        path = Path.Combine(BaseFolder, request.TemplateName + Parser.DefaultExtension);
      }
      else
      {
        request.TemplateName = sPrimaryPart;
        path = Path.Combine(BaseFolder, request.TemplateName + Parser.DefaultExtension);
      }

      return string.Equals(Path.GetExtension(path), Parser.DefaultExtension, StringComparison.OrdinalIgnoreCase);
    }

    
  }
}
