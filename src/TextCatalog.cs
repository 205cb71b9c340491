/*
 * Looks up display strings by key and returns the one for the language currently held by
 * AppLanguage.Shared. Each entry of the table is an array of three strings, and T picks the
 * position from the language code on every call. Nothing here stores or caches that choice.
 * Strings already shown stay in the old language until the caller calls T again after AppLanguage
 * raises Changed.
 */
using System.Collections.Generic;

namespace Dradetix
{
    // Unsupported language codes fall back to English; missing keys return the
    // key itself. The selected language is stored in AppLanguage.
    public static class TextCatalog
    {
        /// <summary>
        /// Each array is ordered English, Spanish, Portuguese, at positions 0, 1 and 2, and T
        /// indexes it directly. Every entry added here needs all three strings in that order,
        /// because a shorter array makes T throw IndexOutOfRangeException for the languages past
        /// its end. Keys use the default case-sensitive comparer, so "Done" does not find "done".
        /// The indexer-style initializer lets a repeated key silently replace the earlier entry
        /// instead of throwing. A string such as shortcuts keeps its line breaks as \n for the
        /// caller to render.
        /// </summary>
        private static readonly Dictionary<string, string[]> Values = new()
        {
            ["appTitle"] = new[] { "Dradetix — Drawing Suite", "Dradetix — Suite de Dibujo", "Dradetix — Suite de Desenho" },

            // Settings
            ["settings"] = new[] { "Settings", "Configuración", "Configurações" },
            ["language"] = new[] { "Language", "Idioma", "Idioma" },
            ["startup"] = new[] { "Start with Windows", "Arrancar con Windows", "Iniciar com o Windows" },
            ["minimizeOnClose"] = new[] { "Minimize on close", "Minimizar al cerrar", "Minimizar ao fechar" },
            ["minimizeOnCloseHelp"] = new[] { "The X hides Dradetix in the notification area. Use Show Dradetix to return, or Exit Dradetix to quit.", "La X oculta Dradetix en el área de notificaciones. Usa Mostrar Dradetix para volver o Salir de Dradetix para cerrar por completo.", "O X oculta o Dradetix na área de notificações. Use Mostrar Dradetix para voltar ou Sair do Dradetix para encerrar." },
            ["startupHelp"] = new[] { "Open Dradetix automatically when you sign in.", "Abrir Dradetix automáticamente al iniciar sesión.", "Abrir o Dradetix automaticamente ao entrar no Windows." },
            ["palette"] = new[] { "Color palette", "Paleta de colores", "Paleta de cores" },
            ["paletteHelp"] = new[] { "Select a color to customize it. Black stays available in the toolbar.", "Selecciona un color para cambiarlo. El negro permanece disponible en la barra.", "Selecione uma cor para alterá-la. O preto permanece disponível na barra." },
            ["paletteLocked"] = new[] { "Activate Pro to unlock all five custom colors. Free uses black.", "Activa Pro para desbloquear los cinco colores personalizables. Free usa negro.", "Ative o Pro para desbloquear as cinco cores personalizáveis. Free usa preto." },
            ["about"] = new[] { "About Dradetix", "Acerca de Dradetix", "Sobre o Dradetix" },
            ["version"] = new[] { "Version", "Versión", "Versão" },
            ["description"] = new[] { "Draw and annotate on your screen with pen, highlighter, shapes, arrows and text.", "Dibuja y anota sobre la pantalla con lápiz, resaltador, formas, flechas y texto.", "Desenhe e anote na tela com lápis, marcador, formas, setas e texto." },
            ["shortcuts"] = new[]
            {
                "Ctrl+Shift+D · Switch drawing/cursor\nCtrl+Shift+C · Clear all\nText: Enter confirms · Shift+Enter adds a line",
                "Ctrl+Shift+D · Alternar dibujo/cursor\nCtrl+Shift+C · Borrar todo\nTexto: Enter confirma · Shift+Enter añade una línea",
                "Ctrl+Shift+D · Alternar desenho/cursor\nCtrl+Shift+C · Apagar tudo\nTexto: Enter confirma · Shift+Enter adiciona uma linha"
            },
            ["done"] = new[] { "Done", "Listo", "Concluído" },

            // Pro
            ["proInactive"] = new[] { "Pro not activated", "Pro sin activar", "Pro não ativado" },
            ["proActive"] = new[] { "Pro active", "Pro activo", "Pro ativo" },
            ["proExpired"] = new[] { "Pro expired", "Pro vencido", "Pro expirado" },
            ["expires"] = new[] { "Valid until", "Válido hasta", "Válido até" },
            ["offer"] = new[] { "US$9 for 12 months · Regular price US$12", "US$9 por 12 meses · Precio regular US$12", "US$9 por 12 meses · Preço normal US$12" },
            ["code"] = new[] { "Pro activation code", "Código de activación Pro", "Código de ativação Pro" },
            ["activate"] = new[] { "Activate Pro", "Activar Pro", "Ativar Pro" },
            ["activated"] = new[] { "Pro activated. Your full color palette is ready.", "Pro activado. Tu paleta completa está lista.", "Pro ativado. Sua paleta completa está pronta." },
            ["invalidCode"] = new[] { "This activation code is invalid.", "El código de activación no es válido.", "O código de ativação é inválido." },
            ["expiredCode"] = new[] { "This activation code has expired.", "Este código de activación ha vencido.", "Este código de ativação expirou." },
            ["saveLicenseError"] = new[] { "The license could not be saved. Please try again.", "No se pudo guardar la licencia. Inténtalo otra vez.", "Não foi possível salvar a licença. Tente novamente." },

            // Overlay toolbar and messages
            ["shapes"] = new[] { "SHAPES", "FORMAS", "FORMAS" },
            ["actions"] = new[] { "ACTIONS", "ACCIONES", "AÇÕES" },
            ["color"] = new[] { "COLOR", "COLOR", "COR" },
            ["size"] = new[] { "SIZE", "TAMAÑO", "TAMANHO" },
            ["pen"] = new[] { "Pen", "Lápiz", "Lápis" },
            ["cursor"] = new[] { "Cursor (Ctrl+Shift+D)", "Cursor (Ctrl+Shift+D)", "Cursor (Ctrl+Shift+D)" },
            ["highlighter"] = new[] { "Highlighter", "Resaltador", "Marcador" }, ["eraser"] = new[] { "Eraser", "Borrador", "Borracha" },
            ["line"] = new[] { "Straight line", "Línea recta", "Linha reta" }, ["arrow"] = new[] { "Arrow", "Flecha", "Seta" },
            ["rectangle"] = new[] { "Rectangle", "Rectángulo", "Retângulo" }, ["ellipse"] = new[] { "Circle / Ellipse", "Círculo / Elipse", "Círculo / Elipse" },
            ["text"] = new[] { "Text · Enter confirms, Shift+Enter new line", "Texto · Enter confirma, Shift+Enter nueva línea", "Texto · Enter confirma, Shift+Enter nova linha" },
            ["laser"] = new[] { "Laser pointer", "Puntero láser", "Ponteiro laser" }, ["undo"] = new[] { "Undo", "Deshacer", "Desfazer" }, ["redo"] = new[] { "Redo", "Rehacer", "Refazer" },
            ["whiteboard"] = new[] { "Whiteboard", "Pizarra blanca", "Quadro branco" }, ["blackboard"] = new[] { "Blackboard", "Pizarra negra", "Quadro preto" },
            ["screenshot"] = new[] { "Capture the entire screen", "Capturar toda la pantalla", "Capturar toda a tela" },
            ["clear"] = new[] { "Clear all (Ctrl+Shift+C)", "Borrar todo (Ctrl+Shift+C)", "Apagar tudo (Ctrl+Shift+C)" },
            ["black"] = new[] { "Black", "Negro", "Preto" }, ["show"] = new[] { "Show drawings and tools", "Mostrar dibujos y herramientas", "Mostrar desenhos e ferramentas" },
            ["hide"] = new[] { "Hide drawings and tools", "Ocultar dibujos y herramientas", "Ocultar desenhos e ferramentas" },
            ["exit"] = new[] { "Exit Dradetix", "Salir de Dradetix", "Sair do Dradetix" }, ["showDradetix"] = new[] { "Show Dradetix", "Mostrar Dradetix", "Mostrar Dradetix" },
            ["colorName"] = new[] { "Color", "Color", "Cor" }, ["level"] = new[] { "Level", "Nivel", "Nível" },
            ["drag"] = new[] { "Drag to move the toolbar", "Arrastra para mover la barra", "Arraste para mover a barra" },
            ["copySuccess"] = new[] { "Screen captured and copied to clipboard.", "Pantalla capturada y copiada al portapapeles.", "Tela capturada e copiada para a área de transferência." },
            ["error"] = new[] { "Something went wrong", "Ocurrió un error", "Ocorreu um erro" },
            ["screenshots"] = new[] { "Screenshot folder", "Carpeta de capturas", "Pasta de capturas" }, ["browse"] = new[] { "Choose folder", "Elegir carpeta", "Escolher pasta" },
            ["getPro"] = new[] { "Get Dradetix Pro", "Obtener Dradetix Pro", "Obter Dradetix Pro" },
            ["getProWhatsApp"] = new[] { "Get Dradetix Pro via WhatsApp · US$9.99", "Obtener Dradetix Pro por WhatsApp · US$9.99", "Obter Dradetix Pro pelo WhatsApp · US$9.99" }
        };

        /// <summary>
        /// Returns the translation of key for the current language. When the key has no entry, it
        /// returns the key itself, so a missing key shows up on screen instead of failing. A null
        /// key throws ArgumentNullException from the dictionary lookup.
        /// </summary>
        public static string T(string key)
        {
            // An unknown key returns here before the language is read, so T("saveError") returns
            // "saveError" whatever Code holds.
            if (!Values.TryGetValue(key, out var translations)) return key;
            // With Code "pt", T("done") gives translations[2], "Concluído", and with "es" it gives
            // "Listo". With "fr", which AppLanguage can load from the UI culture or from its file,
            // the default arm gives "Done". The comparison is exact, so "ES" and "pt-BR" also fall
            // to English.
            return AppLanguage.Shared.Code switch { "es" => translations[1], "pt" => translations[2], _ => translations[0] };
        }
    }
}
