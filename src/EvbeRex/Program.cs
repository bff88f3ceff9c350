/*
 * Starts a Windows Forms app with Brazilian Portuguese strings and sends every unhandled exception
 * to a single handler. That handler stops the HandledThread threads, saves the exception as XML to
 * an "errorfound" marker file, and exits. On the next start, if that marker exists, Main runs a
 * recovery updater instead of the normal panorama form. The marker is deleted only when the
 * updater reports that the data was updated.
 */
using System;
using System.Windows.Forms;
using MelvaVex.Controls.Threading;
using WorldCup.Localization;
using System.Xml.Linq;
using System.IO;
using EvbeRex.XmlData;

namespace EvbeRex
{
  public static class Program
  {
    [MTAThread]
    static void Main()
    {
      // Runs first so the strings are in place before any form is built.
      SetLanguage();
      // Failures reported through HandledThread reach the same handler as domain and UI-thread
      // exceptions, so they all leave the same marker.
      HandledThread.GlobalExceptionHandler = CatastrophicExceptionHandler;
      AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
      // On the desktop, failures in the window's own events reach this event instead of Main's catch.
      Application.ThreadException += (sender, e) => CatastrophicExceptionHandler(e.Exception);
      try
      {
        // CatastrophicExceptionHandler writes this marker, so finding it means an earlier run
        // ended in that handler.
        if (File.Exists(Path.Combine(XmlHelper.XmlsPath, "errorfound")))
          RecoveryProcess();
        else
          Application.Run(new PanoramaForm());
      }
      catch (Exception ex)
      {
        CatastrophicExceptionHandler(ex);
      }
    }

    static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
      CatastrophicExceptionHandler((Exception)e.ExceptionObject);
    }

    /// <summary>
    /// Threads are killed before the report is saved. Saving to the same path overwrites any
    /// earlier marker, so only the latest failure is kept.
    /// </summary>
    private static void CatastrophicExceptionHandler(Exception ex)
    {
      HandledThread.KillAllThreads();
      var xml = Program.GetXmlFromException(ex, "ErrorFound");
      xml.Save(Path.Combine(XmlHelper.XmlsPath, "errorfound"));
      Application.Exit();
    }

    /// <summary>
    /// Builds nested XML for an exception. For an exception A with inner B, whose own inner is C, A
    /// holds InnerException(B), which holds InnerException(C). A and B also each hold
    /// BaseException(C), so the deepest exception appears more than once.
    /// </summary>
    public static XElement GetXmlFromException(Exception ex, string name)
    {
      var xml = new XElement(name);
      xml.SetAttributeValue("type", ex.GetType().ToString());
      xml.SetAttributeValue("message", ex.Message);
      xml.Add(new XElement("stacktrace", ex.StackTrace));
      if (ex.InnerException != null)
        xml.Add(GetXmlFromException(ex.InnerException, "InnerException"));

      // If GetBaseException throws, the element is returned without a BaseException child.
      try
      {
        var baseException = ex.GetBaseException();
        // An exception with no inner exception is its own base, so this check keeps it from being
        // nested inside itself.
        if (baseException != null && baseException != ex)
          xml.Add(GetXmlFromException(baseException, "BaseException"));
      }
      catch { }
      return xml;
    }

    private static void RecoveryProcess()
    {
      // versions.xml is removed before the updater starts. File.Delete does not throw when the
      // file is absent.
      File.Delete(Path.Combine(XmlHelper.XmlsPath, "versions.xml"));

      var f = new UpdaterForm()
      {
        CatastrophicMode = true
      };
      // The marker is cleared only through this callback. If the updater never invokes it, the
      // marker stays and the next start runs recovery again.
      f.OnDataUpdatedAction = () => File.Delete(Path.Combine(XmlHelper.XmlsPath, "errorfound"));

      Application.Run(f);
    }

    private static void SetLanguage()
    {
      // Replaces the current string set with fixed values. Entries such as GroupX and DownloadingX
      // hold a {0} placeholder that is filled in by string formatting.
      WCStrings.Current = new WCStrings()
      {
        LanguageId = "BR",
        LanguageName = "Brazilian Portuguese",

        Today = "Hoje",
        Credits = "Créditos",
        Development = "Desenvolvimento",
        News = "Notícias",

        FeedName = "FIFA.com - Notícias",
        FeedUrl = "http://pt.fifa.com/worldcup/teams/team=43924/news/rss.xml",

        DonateLine1 = "Este é um programa gratuito",
        DonateLine2 = "Se deseja contribuir",
        DonateLine3 = "clique aqui para Doar",

        June = "Junho",
        July = "Julho",

        PlayOffs = "Fase de Grupos",
        RoundOf16 = "Oitavas de Final",
        QuarterFinals = "Quartas de Final",
        SemiFinals = "Semifinal",
        ThirdPlace = "3º/4º Lugares",
        Final = "Final",

        Match = "Jogo",
        GroupX = "Grupo {0}",
        GroupXMatches = "Jogos do Grupo {0}",
        NewsFrom = "de {0}",
        Matches = "Jogos",

        MP = "J",
        W = "V",
        D = "E",
        L = "D",
        GF = "GM",
        GA = "GS",
        Pts = "Pts",

        WhatsNew = "Últimas Notícias",
        Groups = "Grupos",
        Calendar = "Calendário",
        Update = "Atualizar",
        Exit = "Sair",

        ReadMore = "Leia mais...",
        InYourBrowser = "(no seu navegador)",

        ContactingServer = "Conectando ao servidor...",
        CheckingForUpdates = "Verificando atualizações...",
        ApplyingChanges = "Atualizando...",
        YourDataIsNowUpdated = "Os dados foram atualizados com sucesso.",
        PressStart1 = "Clique em 'Iniciar'",
        PressStart2 = "para atualizar os dados do Mundial",

        DownloadingX = "Baixando {0}",
        DownloadingCompleted = "Download completado.",
        NoChangesFound = "Sem alterações encontradas.",
        OopsTitle = "Oops! Ocorreu um erro",
        OopsSubTitle = "Tente atualizar novamente",
        OopsText = "Clique em 'Iniciar' para atualizar.",
        Cancelling = "Cancelando...",
        StoppingUpdate = "Interrompendo atualização...",

        NotUpdated = "Não atualizado",
        ProcessCancelled = "A atualização foi cancelada.",
        RecoveringProcess = "Recuperando o processo",

        Updating = "Atualizando...",
        Cancel = "Cancelar",
        ProcessCompleted = "Processo terminado.",
        ProcessFailed = "Processo falhou.",
        Start = "Iniciar",
        Back = "Voltar",

        NotStarted = "Não iniciado",
        InProgress = "Em progresso",
        Finished = "Terminado",
      };
    }
  }
}
