namespace WorldCup.BR.Properties {
  /// <summary>
  ///   Cadeia de caracteres de recurso fortemente tipada, etc.
  /// </summary>
  // Essa classe foi gerada automaticamente pela classe StronglyTypedResourceBuilder
  // através de uma ferramenta como ResGen ou Visual Studio.
  // Para adicionar ou remover um associado, edite o arquivo .ResX e execute ResGen novamente
  // com a opção /str, ou recrie o projeto do VS.
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "11.0.0.0")]
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
  [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
  internal class Resources {
    private static global::System.Resources.ResourceManager _resMgr;
    private static global::System.Globalization.CultureInfo _resCulture;
    
    [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
    internal Resources() {
    }
    
    /// <summary>
    ///   Retorna a instância de ResourceManager armazenada em cache usada por essa classe.
    /// </summary>
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    public static global::System.Resources.ResourceManager ResourceManager {
      // Created on first read and cached; the check is not locked, so two threads racing here may
      // each build a manager, which only costs a duplicate instance.
      get {
        if (object.ReferenceEquals(_resMgr, null)) {
          // The base name must match the embedded resource's namespace and file name, or every
          // lookup fails at run time.
          global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("WorldCup.BR.Properties.Resources", typeof(Resources).Assembly);
          _resMgr = temp;
        }
        return _resMgr;
      }
    }
    
    /// <summary>
    ///   Substitui a propriedade CurrentUICulture do thread atual para todas as
    ///   pesquisas de recursos usando essa classe de recurso fortemente tipada.
    /// </summary>
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    public static global::System.Globalization.CultureInfo Culture {
      // Null by default, which makes lookups fall back to the current thread's UI culture.
      get {
        return _resCulture;
      }
      // Setting this affects every later lookup through this class, on all threads.
      set {
        _resCulture = value;
      }
    }
  }
}
