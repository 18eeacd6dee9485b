// ES module the Flow and Sequence views import: draws the Mermaid diagrams that the rule engine's
// MermaidStructureHandler writes, with the npm package mermaid (its script mermaid.min.js is
// copied beside this file by the build).
let loading;

function loadMermaid() {
    if (!loading) {
        // mermaid.min.js is a classic script (not a module) that sets globalThis.mermaid.
        loading = globalThis.mermaid ? Promise.resolve(globalThis.mermaid) : new Promise((resolve, reject) => {
            const script = document.createElement("script");
            script.src = new URL("./mermaid.min.js", import.meta.url).href;
            script.onload = () => resolve(globalThis.mermaid);
            script.onerror = () => reject(new Error("mermaid.min.js could not be loaded"));
            document.head.appendChild(script);
        });
    }
    return loading;
}

// The flow nodes carry HTML labels with hover titles, which need the loose security level.
export async function Initialize() {
    const mermaid = await loadMermaid();
    mermaid.initialize({ startOnLoad: false, securityLevel: "loose" });
}

let counter = 0;

// Draws the definition into every diagram container (div.mermaid) on the page.
export async function RenderAll(definition) {
    const mermaid = await loadMermaid();
    for (const container of document.querySelectorAll("div.mermaid")) {
        const { svg, bindFunctions } = await mermaid.render("mermaid-diagram-" + (++counter), definition);
        container.innerHTML = svg;
        bindFunctions?.(container);
    }
}
